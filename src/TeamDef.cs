/*
 * Holds a team's saved data: kits as Strip values, players as sPlayerInfo, and TeamDef, which
 * gathers the team, pitch, stands, squad, formation name and kits and saves or loads itself as
 * XML. A player built from a squad number gets stats from a Random seeded by its name and team
 * rating, then appearance and role from the shared Game.GameMan.SetPieceRand, and SanityCheck then
 * clamps or wraps each value into range. TeamDef.SanityCheck fills the squad up to eleven, checks
 * every stand and player, and makes sure stand 2 or 3 has a tunnel. CopyTo gives another TeamDef
 * its own player objects, and Save and Load go through XmlSerializer on files under the save
 * device's container.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Fitba
{
    #region Team Defs
    /// <summary>
    /// One kit's colours and shirt and short styles; being a struct, assigning a Strip copies all
    /// its values, so TeamDef.CopyTo can share kits by plain assignment.
    /// </summary>
    public struct Strip
    {
        public Color BaseShortColor;
        public Color SecondShortColor;

        public Color BaseShirtColor;
        public Color ShirtColor;

        public Color NumberColor;

        public TeamDef.eShirtStyle ShirtStyle;
        public TeamDef.eShortStyle ShortStyle;

        /// <summary>
        /// NumberColor is not a parameter; every Strip built here gets white numbers.
        /// </summary>
        public Strip( Color BaseShortCol, Color SecondShortCol,
                        Color BaseShirtCol, Color ShirtCol, TeamDef.eShirtStyle ShirtS, TeamDef.eShortStyle ShortS )
        {
            BaseShortColor = BaseShortCol;
            SecondShortColor = SecondShortCol;

            BaseShirtColor = BaseShirtCol;
            ShirtColor = ShirtCol;

            NumberColor = Color.White;

            ShirtStyle = ShirtS;
            ShortStyle = ShortS;
        }
    }

    /// <summary>
    /// One squad member, written out with its TeamDef; XmlSerializer needs the public fields and
    /// the parameterless constructor below. The defaults are what a player made with that
    /// constructor holds until it is copied or randomised.
    /// </summary>
    public class sPlayerInfo
    {
        public string mName = "Triallist";

        /// <summary>
        /// SanityCheck holds height to 1.6–1.95, weight to 0.8–1.2, and the six ability stats to
        /// 0.75–1.25.
        /// </summary>
        public float mHeight = 1.7f;
        public float mWeight = 1.2f;
        public float mSpeed = 1.0f;
        public float mPower = 1.0f;
        public float mControl = 1.0f;
        public float mPassAccuracy = 1.0f;
        public float mShotAccuracy = 1.0f;
        public float mHeading = 1.0f;

        public int mHeadTextureIndex = 0;
        public int mHairIndex = 0;
        public int mHairModelIndex = 0;

        public int mSquadNo = 0;

        /// <summary>
        /// Kept between 0 and 5 by GenerateStats and SanityCheck; TeamDef.CalcStarRatingFromPlayers
        /// averages it.
        /// </summary>
        public float mStarRating = 1.5f;

        public Formation.ePlayerRoles mRole = Formation.ePlayerRoles.CentreBack;

        /// <summary>
        /// Copies every field, including the appRand reference, so the copy and the source draw
        /// from the same Random object.
        /// </summary>
        public void CopyFrom( sPlayerInfo C )
        {
            mName = C.mName;
            mHeight = C.mHeight;
            mWeight = C.mWeight;
            mSpeed = C.mSpeed;
            mPower = C.mPower;
            mControl = C.mControl;
            mPassAccuracy = C.mPassAccuracy;
            mShotAccuracy = C.mShotAccuracy;
            mHeading = C.mHeading;
            mHeadTextureIndex = C.mHeadTextureIndex;
            mHairIndex = C.mHairIndex;
            mHairModelIndex = C.mHairModelIndex;
            mSquadNo = C.mSquadNo;
            mStarRating = C.mStarRating;
            mRole = C.mRole;

            appRand = C.appRand;
        }

        /// <summary>
        /// A squad number n takes role n-1 of the formation when that index exists, so squad 1
        /// takes Form.mPlayerRoles[0]. Failing that, squad 12 is a goalkeeper and any other number
        /// gets a role index from 0 to 11, since NextDouble is below 1 and Rand * 12 truncates.
        /// </summary>
        private Formation.ePlayerRoles GetRoleFromSquadNumber( Formation Form )
        {
            int ArrayIndex = mSquadNo - 1;
            if ( ArrayIndex >= 0 && Form != null && ArrayIndex < Form.mPlayerRoles.Length )
            {
                return Form.mPlayerRoles[ArrayIndex];
            }

            if ( mSquadNo == 12 )
            {
                return Formation.ePlayerRoles.GoalKeeper;
            }

            float Rand = (float)appRand.NextDouble();
            int Index = (int)( Rand * 12.0f );

            return ( Formation.ePlayerRoles )Index;
        }

        /// <summary>
        /// Each index is NextDouble times the list size, truncated, so it lands from 0 to size-1
        /// when the list is not empty. Height falls in 1.65–1.95 and weight in 0.8–1.2, both inside
        /// SanityCheck's limits.
        /// </summary>
        private void RandomiseAppearance( Formation Form )
        {
            mHeadTextureIndex = (int)( (float)appRand.NextDouble() * (float)Game.PlayerRend.mHeadTex.Length );
            mHairIndex = (int)( (float)appRand.NextDouble() * (float)Game.PlayerRend.mHairList.Count );

            mHeight = 1.65f + (float)appRand.NextDouble() * 0.3f;
            mWeight = 0.8f + (float)appRand.NextDouble() * 0.4f;

            mHairModelIndex = (int)( (float)appRand.NextDouble() * (float)Game.PlayerRend.mHair.Length );

            mRole = GetRoleFromSquadNumber( Form );

 
        }

        /// <summary>
        /// SanityCheck comes last, so any stat pushed past its range by GenerateStats' role bonus
        /// is cut back to 1.25.
        /// </summary>
        public void Randomise( float TeamStarRating, Formation Form )
        {
            GenerateStats( TeamStarRating );

            RandomiseAppearance( Form );

            SanityCheck();
        }

        /// <summary>
        /// Field initialisers run before a constructor's body, so appRand is already set when the
        /// squad-number constructor calls Randomise.
        /// </summary>
        Random appRand = Game.GameMan.SetPieceRand;

        /// <summary>
        /// mSquadNo must be set before Randomise, because GetRoleFromSquadNumber reads it to pick
        /// the role.
        /// </summary>
        public sPlayerInfo( int SquadNo, float TeamStarRating, Formation Form )
        {
            mSquadNo = SquadNo;

            Randomise( TeamStarRating, Form );
        }
        
        public sPlayerInfo()
        {

        }

        /// <summary>
        /// Sums the square of each character code, so "AB" gives 65*65 + 66*66 = 8581. Names with
        /// the same characters in any order give the same value.
        /// </summary>
        int NameCRC()
        {
            int Value = 0;

            foreach ( char c in mName )
            {
                Value += c * c;
            }

            return Value;
        }

        /// <summary>
        /// Adds 0.07 per star to each stat, so five stars add 0.35 and zero stars add nothing.
        /// </summary>
        float GetStarRatingFac()
        {
            return mStarRating * 0.07f;
        }

        /// <summary>
        /// Raises a role's strengths by 0.1 and lowers its weak points by 0.05; a role with no case
        /// here leaves the stats as they are.
        /// </summary>
        void AdjustStatsForRole()
        {
            float s = 0.1f;
            float w = 0.05f;

            switch ( mRole )
            {
                case ( Formation.ePlayerRoles.TargetMan ):
                    mPower += s;
                    mHeading += s;
                    mControl -= w;
                    break;

                case ( Formation.ePlayerRoles.SupportStriker ):
                    mShotAccuracy += s;
                    mPassAccuracy += s;
                    mHeading -= w;
                    break;

                case ( Formation.ePlayerRoles.OnTheShoulderPredator ):
                    mSpeed += s;
                    mShotAccuracy += s;
                    mPower -= w;
                    break;

                case ( Formation.ePlayerRoles.Winger ):
                    mSpeed += s;
                    mControl += s;
                    mShotAccuracy -= w;
                    break;

                case ( Formation.ePlayerRoles.CentralMidfielder ):
                    mPassAccuracy += s;
                    break;

                case ( Formation.ePlayerRoles.DefensiveMidfielder ):
                    mPassAccuracy += s;
                    mShotAccuracy -= w;
                    break;

                case ( Formation.ePlayerRoles.AttackingMidfielder ):
                    mPassAccuracy += s;
                    mShotAccuracy += s;
                    break;
                
                case ( Formation.ePlayerRoles.Sweeper ):
                    mPassAccuracy += s;
                    mPower -= w;
                    break;
                
                case ( Formation.ePlayerRoles.CentreBack ):
                    mHeading += s;
                    mControl -= w;
                    break;
                
                case ( Formation.ePlayerRoles.FullBack ):
                    mShotAccuracy -= w;
                    break;
                
                case ( Formation.ePlayerRoles.WingBack ):
                    mSpeed += s;
                    mPower -= w;
                    mHeading -= w;
                    break;
                
                case ( Formation.ePlayerRoles.Libero ):
                    mPassAccuracy += s;
                    mShotAccuracy -= w;
                    break;
                case ( Formation.ePlayerRoles.GoalKeeper ):
                    mPower += s;
                    mHeading -= w;
                    mControl -= w;
                    break;
                
            }
 
        }

        /// <summary>
        /// The Random is seeded from the name, so the same name and team rating always give the
        /// same stats, and each NextDouble call is tied to its stat by order, so reordering these
        /// lines changes every result for a saved name.
        /// </summary>
        public void GenerateStats( float TeamStarRating )
        {
            Random StatGen = new Random( NameCRC() );

            // Star rating spreads two stars around the team's rating less one: a team rating of
            // 3.0 gives 2.0 up to just under 4.0, then it is clamped to 0–5.
            mStarRating = (TeamStarRating-1.0f) + (float)StatGen.NextDouble() *2.0f;

            if ( mStarRating < 0 )
            {
                mStarRating = 0;
            }
            else if ( mStarRating > 5 )
            {
                mStarRating = 5;
            }


            // Each stat is 0.8 plus up to 0.2 plus the star factor; at 4 stars with a draw of 0.5
            // that is 0.8 + 0.1 + 0.28 = 1.18.
            mSpeed = 0.8f + 0.2f * (float)StatGen.NextDouble() + GetStarRatingFac();
            mPower = 0.8f + 0.2f * (float)StatGen.NextDouble() + GetStarRatingFac();
            mPassAccuracy = 0.8f + 0.2f * (float)StatGen.NextDouble() + GetStarRatingFac();
            mShotAccuracy = 0.8f + 0.2f * (float)StatGen.NextDouble() + GetStarRatingFac();
            mHeading = 0.8f + 0.2f * (float)StatGen.NextDouble() + GetStarRatingFac();
            mControl = 0.8f + 0.2f * (float)StatGen.NextDouble() + GetStarRatingFac();
            mHeading = 0.8f + 0.2f * (float)StatGen.NextDouble() + GetStarRatingFac();

            AdjustStatsForRole();

        }

        /// <summary>
        /// Clamps an ability stat into 0.75–1.25; SanityCheck applies it to all six.
        /// </summary>
        private float BoundValue( float OrigValue )
        {
            if ( OrigValue < 0.75f )
            {
                return 0.75f;
            }
            if ( OrigValue > 1.25f )
            {
                return 1.25f;
            }

            return OrigValue;
        }

        /// <summary>
        /// Clamps physical and ability stats, but wraps indexes round their lists: one past the end
        /// becomes 0 and -1 becomes the last entry, so stepping a value up or down in a menu cycles
        /// through it.
        /// </summary>
        public void SanityCheck()
        {
            if ( mHeight > 1.95f )
            {
                mHeight = 1.95f;
            }
            else if ( mHeight < 1.6f )
            {
                mHeight = 1.60f;
            }

            if ( mWeight > 1.20f )
            {
                mWeight = 1.20f;
            }
            else if ( mWeight < 0.8f )
            {
                mWeight = 0.80f;
            }

            mSpeed = BoundValue(mSpeed);
            mPower = BoundValue( mPower );
            mControl = BoundValue( mControl );
            mPassAccuracy = BoundValue( mPassAccuracy );
            mShotAccuracy = BoundValue( mShotAccuracy );
            mHeading = BoundValue( mHeading );

            ////just checks that the users scroll through the values, headtextureindex and hairindex are not out of bounds, hairindex at onw point had no restrictions

            if ( mHeadTextureIndex >= Game.PlayerRend.mHeadTex.Length )
            {
                mHeadTextureIndex = 0;
            }
            if ( mHeadTextureIndex < 0  )
            {
                mHeadTextureIndex = Game.PlayerRend.mHeadTex.Length - 1;
            }
            
            if ( mHairIndex >= Game.PlayerRend.mHairList.Count )
            {
                mHairIndex = 0;
            }
            if ( mHairIndex < 0  )
            {
                mHairIndex = Game.PlayerRend.mHairList.Count - 1;
            }

            if (mHairModelIndex >= Game.PlayerRend.mHair.Length)
            {
                mHairModelIndex = 0;
            }
            if (mHairModelIndex < 0)
            {
                mHairModelIndex = Game.PlayerRend.mHair.Length - 1;
            }

            // Squad numbers wrap in 1–99: 100 becomes 1 and 0 becomes 99.
            if ( mSquadNo > 99 )
            {
                mSquadNo = 1;
            }
            else if ( mSquadNo < 1 )
            {
                mSquadNo = 99;
            }

            // Roles wrap by their enum values between TargetMan and GoalKeeper, the same way as
            // the indexes above.
            if ( (int)mRole > (int)Formation.ePlayerRoles.GoalKeeper )
            {
                mRole = Formation.ePlayerRoles.TargetMan;
            } 
            else if ( (int)mRole < (int)Formation.ePlayerRoles.TargetMan )
            {
                mRole = Formation.ePlayerRoles.GoalKeeper;
            }

            if( mStarRating>5 )
            {
                mStarRating = 5;
            }
            else if( mStarRating<0)
            {
                mStarRating = 0;
            }


        }
    }

    /// <summary>
    /// A whole team as written to and read from XML; each public field here becomes part of the
    /// saved file.
    /// </summary>
    public class TeamDef
    {
        public enum eShirtStyle
        {
            eShirtPlain = 0,
            eShirtStripe = 1,
            eShirtTopBar = 2,
            eShirtSleeves = 3,
            eShirtHalves = 4,
            eShirtCenterStripe = 5,
            eShirtHoops = 6,
            eShirtTopStripe = 7,
            eNumShirtStyles = 8,
        }

        public enum eShortStyle
        {
            eShortPlain = 0,
            eShortTrim = 1,
            eNumShortStyles = 2,
        }

        public string LeagueName = "Default";
        
        public string FileName = "DefaultTeam.xml";
        
        public string TeamName = "UnNamed United";

        public float StarRating = 3.0f;

        public Vector2 PitchSize = new Vector2( 68, 100 );

        public int PitchPattern = 0;

        /// <summary>
        /// Four stands; the constructor marks stand 0 as the away stand, and SanityCheck makes sure
        /// stand 2 or 3 has a tunnel. CopyTo expects both TeamDefs to hold at least four.
        /// </summary>
        public PitchRenderer.StandDefinition[] StandDefs = {new PitchRenderer.StandDefinition(),
                                                            new PitchRenderer.StandDefinition(),
                                                            new PitchRenderer.StandDefinition(),
                                                            new PitchRenderer.StandDefinition(),};

        public List<sPlayerInfo> PlayerInfo = new List<sPlayerInfo>();
        public string FormationName = "442";


        /// <summary>
        /// Three outfield kits; CopyTo copies exactly indexes 0 to 2.
        /// </summary>
        public Strip[] Kits = { new Strip(
                                        Color.White, // BaseShortCol 
                                         Color.Blue, // Second
                                         Color.Blue, // Base
                                          Color.White // 2nd
                                            ,eShirtStyle.eShirtSleeves, eShortStyle.eShortTrim

                                        ),

                                        new Strip(
                                         Color.Black, // BaseShortCol 
                                         Color.Red, // Second
                                         Color.Black, // Base
                                          Color.Red // 2nd
                                            ,eShirtStyle.eShirtStripe, eShortStyle.eShortTrim
                                        ),
                                   
                                         new Strip(
                                          Color.Green, // BaseShortCol 
                                          Color.Green, // Second
                                          Color.Yellow, // Base
                                         Color.Green // 2nd
                                            ,eShirtStyle.eShirtTopBar, eShortStyle.eShortPlain
                                         )
                           };

        /// <summary>
        /// Three goalkeeper kits, copied the same way as Kits.
        /// </summary>
        public Strip[] GKKits = { new Strip(
                                         Color.White, // BaseShortCol 
                                          Color.White, // Second
                                         Color.Green, // Base
                                          Color.Green // 2nd
                                         ,eShirtStyle.eShirtPlain, eShortStyle.eShortPlain
                                        ),
                                   
                                         new Strip(
                                          Color.Green, // BaseShortCol 
                                          Color.Green, // Second
                                          Color.Green, // Base
                                         Color.DarkGreen // 2nd
                                         ,eShirtStyle.eShirtTopBar, eShortStyle.eShortPlain
                                         ),
                                         
                                         new Strip(
                                         Color.White, // BaseShortCol 
                                          Color.White, // Second
                                         Color.Green, // Base
                                          Color.Green // 2nd
                                         ,eShirtStyle.eShirtPlain, eShortStyle.eShortPlain
                                        )
                           };

        /// <summary>
        /// Makes C a copy of this team. Players are rebuilt as new sPlayerInfo objects so later
        /// edits to C's squad leave this one alone, and stands are copied into C's own
        /// StandDefinition objects rather than swapped in.
        /// </summary>
        public void CopyTo( TeamDef C )
        {
            C.LeagueName = LeagueName;
            C.FileName = FileName;

            C.TeamName = TeamName;
            C.StarRating = StarRating;

            C.PitchPattern = PitchPattern;
            C.PitchSize = PitchSize;
            
            C.PlayerInfo.Clear();
            foreach ( sPlayerInfo P in PlayerInfo )
            {
                sPlayerInfo NewP = new sPlayerInfo();
                NewP.CopyFrom( P );

                C.PlayerInfo.Add( NewP );
            }

            StandDefs[0].CopyTo( C.StandDefs[0] );
            StandDefs[1].CopyTo( C.StandDefs[1] );
            StandDefs[2].CopyTo( C.StandDefs[2] );
            StandDefs[3].CopyTo( C.StandDefs[3] );

            C.FormationName = FormationName;
            C.Kits[0] = Kits[0];
            C.Kits[1] = Kits[1];
            C.Kits[2] = Kits[2];

            C.GKKits[0] = GKKits[0];
            C.GKKits[1] = GKKits[1];
            C.GKKits[2] = GKKits[2];

        }

        /// <summary>
        /// Runs for every TeamDef, including one built while loading from XML, before the file's
        /// own values are filled in.
        /// </summary>
        public TeamDef()
        {
            StandDefs[0].AwayStand = true;
        }

        /// <summary>
        /// Takes the mean player star rating, so players at 2, 3 and 4 give 3; an empty squad
        /// leaves 0 rather than dividing by zero.
        /// </summary>
        public void CalcStarRatingFromPlayers()
        {
            StarRating = 0;
            foreach ( sPlayerInfo Pi in PlayerInfo )
            {
                StarRating += Pi.mStarRating;
            }

            if ( PlayerInfo.Count > 0 )
            {
                StarRating /= ( (float)PlayerInfo.Count );
            }        
        }

        /// <summary>
        /// A squad short of eleven gets new players numbered from Count+1 at a 1.5 team rating,
        /// each taking its role from the current formation; a squad of nine gains numbers 10 and
        /// 11.
        /// </summary>
        public void SanityCheck()
        {
            while ( PlayerInfo.Count < 11 )
            {
                PlayerInfo.Add( new sPlayerInfo( PlayerInfo.Count + 1, 1.5f, Game.GameMan.TacticsMan.GetFormation( FormationName ) ) );
            }

            foreach ( PitchRenderer.StandDefinition sd in StandDefs )
            {
                sd.SanityCheck();
            }
            foreach ( sPlayerInfo p in PlayerInfo )
            {
                p.SanityCheck();
            }

            // With no tunnel on stand 2 or 3, a coin flip on SetPieceRand gives one of them the
            // tunnel.
            if ( !StandDefs[2].HasTunnel && !StandDefs[3].HasTunnel )
            {
                if ( Game.GameMan.SetPieceRand.NextDouble() > 0.5 )
                {
                    StandDefs[2].HasTunnel = true;
                }
                else
                {
                    StandDefs[3].HasTunnel = true;
                }
            }

        }

        /////////////////////////////////////
        ////////////////////////////////////
        //// SAVE & LOAD
        ////////////////////
        /////////////////////////////////////

        public bool Save( bool NoOverwrite )
        {
            // Saving needs a connected save device; the file goes under the "Fitba" container in
            // its TeamDefs folder, named by FileName.
            if ( Game.SaveDevice != null && Game.SaveDevice.IsConnected )
            {
                StorageContainer container = Game.SaveDevice.OpenContainer( "Fitba" );


                string filename = Path.Combine( container.Path, "TeamDefs/" + FileName );


                // With NoOverwrite set, an existing file stops the save: the container is
                // released, a dialog tells the player, and false is returned.
                if ( NoOverwrite )
                {
                    if ( File.Exists( filename ) )
                    {
                        container.Dispose();

                        Game.MenuMan.PopInfoDialog( "A Team with this name already exists." );

                        return false;
                    }
                }

                // Open the file, creating it if necessary
                FileStream the_filestream = File.Create( filename );
                // The finally block closes the stream and releases the container even when
                // serialising throws; that exception then leaves Save, and the success dialog is
                // not shown.
                try
                {
                    // Convert the object to XML data and put it in the stream
                    System.Xml.Serialization.XmlSerializer SerializeFile = new System.Xml.Serialization.XmlSerializer( typeof( TeamDef ) );
                    SerializeFile.Serialize( the_filestream, this );
                }
                finally
                {
                    // Close the file
                    the_filestream.Close();

                    container.Dispose();
                }

                Game.MenuMan.PopInfoDialog( "Save Successful" );

            }
            else
            {
                Game.MenuMan.PopInfoDialog( "Save Device Error" );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads a TeamDef back from XML. A deserialising failure is written to the console and
        /// gives null, so callers must check the result, while a file that cannot be opened throws
        /// from File.OpenRead, which is outside the try.
        /// </summary>
        public static TeamDef Load( string filename )
        {
            FileStream the_file = File.OpenRead( filename );

            // Convert the XML data in the stream back to an object
            System.Xml.Serialization.XmlSerializer DeSerializeFile = new System.Xml.Serialization.XmlSerializer( typeof( TeamDef ) );

            try
            {
                TeamDef DeSerializedTeam = (TeamDef)DeSerializeFile.Deserialize( the_file );

                // Close the file
                the_file.Close();

                return DeSerializedTeam;
            }
            catch ( Exception E )
            {
                Console.WriteLine( "Whilst Loading " + filename + " " + E.ToString() );
                the_file.Close();
                return null;
            }
        }


    }
    #endregion;
}
