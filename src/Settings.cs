namespace Fitba
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Net;
    using Microsoft.Xna.Framework.Storage;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// The public fields form the XML format; renaming one loses that value from files already
    /// saved.
    /// </summary>
    public class Settings
    {
        public string FileName = "UserSettings.xml";

        public bool DisableMRT = false;

        // Players Online Name
        public string OnlineName = "Player";

        public enum Difficulty
        {
            /// <summary>
            /// Members are stored by name, so renaming one stops older files from loading.
            /// </summary>
            eEasy,
            eHard,
        };
        public Difficulty DifficultyLevel;

        public int PreferredFullScreenWidth=1280;       // preferred backbuffer width
        public int PreferredFullScreenHeight=720;       // preferred backbuffer height
        public bool FirstRun=true;                      // indicates if its the first time the game has been run

        public bool StatGatheringAllowed = true;        // indicates if it is ok to gather anonymous usage stats

        public bool RumbleOn = true;                    // allow controller to rumble.

        public int CameraMode = 2;                      // which camera win/loss mode to use.

        // the length in minutes of each half.
        public int HalfLength=90;                        // length of each half of game in minutes
        
        // Saves the settings to file
        public void Save()
        {
            // Save the settings file.
            if (Game.SaveDevice != null && Game.SaveDevice.IsConnected)
            {
                // Must match the container name Load opens.
                StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");

                string filename = Path.Combine(container.Path, FileName);

                // Open the file, creating it if necessary
                Stream stream = File.Create(filename);
                try
                {
                    // Convert the object to XML data and put it in the stream
                    XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                    serializer.Serialize(stream, this);
                }
                finally
                {
                    // Close the file
                    stream.Close();

                    // Dispose the container, to commit changes
                    container.Dispose();
                }
            }
        }

        public static void Load(string filename, ref Settings GameSettings)
        {            
            // Save skips silently in this case; Load tells the user instead.
            if ((Game.SaveDevice == null) || (Game.SaveDevice.IsConnected == false))
            {
                Game.MenuMan.PopInfoDialog("Save Device Error");
                return;
            }

            Stream stream;            
            StorageContainer container = Game.SaveDevice.OpenContainer("Fitba");

            string filePath = Path.Combine(container.Path, filename);

            // No file is not an error: the caller's settings, such as first-run defaults, stay
            // untouched.
            if (!File.Exists(filePath))
            {
                container.Dispose();
                return;
            }

            stream = File.OpenRead(filePath);
            try
            {
                // Convert the XML data in the stream to a Settings object
                XmlSerializer serializer = new XmlSerializer(typeof(Settings));
                // A fresh Settings replaces the caller's object; fields missing from an older file
                // keep the initializers above.
                GameSettings = (Settings)serializer.Deserialize(stream);
                // FileName is serialized too, so it is reset to the name actually read, and a
                // later Save writes back there.
                GameSettings.FileName = filename;
            }
            finally
            {
                // Close the file
                stream.Close();

                // Dispose the container, to commit changes
                container.Dispose();
            }
        }
    }
}
