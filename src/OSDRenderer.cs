using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#if (NETFX_CORE)
using Windows.Storage;
#else
#endif

namespace Fitba
{
    public class OSDRenderer
    {
        #region Fonts and Surfaces
        public SpriteFont TypoNeg;
        public SpriteBatch FontSpriteBatch;
        public Texture2D BackTex;
        public Texture2D StickTex;
        public Texture2D CardTex;

        public Texture2D mMiniMapPitch;
        public Texture2D mMiniMapPlayerMarker;
        #endregion

        #region Display state and variables
        public float mScoreDisplayTimer = -1;
        public float mCardDisplayTimer = -1;
        Vector2 mTimeStringMeasure = new Vector2(0, 0);
        Vector2 mHomeTeamNameMeasure = new Vector2(0, 0);
        Vector2 mAwayTeamNameMeasure = new Vector2(0, 0);
        Vector2 Margins = new Vector2(50, 40);

        public bool mDisplayStats = false;
        public bool mDisplayFPS = false;
        #endregion

        public void DisplayScoreOverlay()
        {
            mScoreDisplayTimer = 0;
        }

        public void DisplayCardOverlay()
        {
            mCardDisplayTimer = 0;
        }

        public void ReSet()
        {
            mScoreDisplayTimer = -1;
            mCardDisplayTimer = -1;

            mTimeStringMeasure = TypoNeg.MeasureString("00:00");
            mHomeTeamNameMeasure = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.HomeTeam.TeamDefinition.TeamName));
            mAwayTeamNameMeasure = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.AwayTeam.TeamDefinition.TeamName));
        }

        public void LoadGraphicsContent(ContentManager ContentMan)
        {
            TypoNeg = ContentMan.Load<SpriteFont>("Gfx/Fonts/TypeONeg");
            BackTex = ContentMan.Load<Texture2D>("Gfx/OSD/OSDBack");
            StickTex = ContentMan.Load<Texture2D>("Gfx/Pads/stickandarrows");
            mMiniMapPitch = ContentMan.Load<Texture2D>("Gfx/OSD/Pitch");
            CardTex = ContentMan.Load<Texture2D>("Gfx/OSD/Card");

            mMiniMapPlayerMarker = ContentMan.Load<Texture2D>("Gfx/OSD/playermarker");

            FontSpriteBatch = new SpriteBatch(Game.graphics.GraphicsDevice);
        }

        public void Init()
        {
        }

        public bool IsCardDisplayActive()
        {
            if (mCardDisplayTimer < 0)
            {
                return false;
            }

            return true;
        }

        void RenderCardInfo()
        {
            if (mCardDisplayTimer < 0)
            {
                return;
            }

            mCardDisplayTimer += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;

            float SlideIn = 0.2f;
            float Display = 1.0f;
            float SlideOut = 0.2f;

            if(Game.GameMan.mOfficials.mPlayerToBeCarded == null)
            {
                return;
            }


            if (mCardDisplayTimer > (SlideIn + Display + SlideOut))
            {
                mCardDisplayTimer = -1;
                return;
            }

            float Mod = 0;

            if (mCardDisplayTimer < SlideIn)
            {
                Mod = mCardDisplayTimer / SlideIn;
            }
            else if (mCardDisplayTimer < (SlideIn + Display))
            {
                Mod = 1;
            }
            else
            {
                Mod = 1.0f - ((mCardDisplayTimer - (SlideIn + Display)) / SlideOut);
            }

            bool Home = Game.GameMan.mOfficials.mPlayerToBeCarded.mHome;

            Rectangle rect = new Rectangle();
            Vector2 Pos = new Vector2();
            Vector2 Off = new Vector2(0, 0);

            float Height = TypoNeg.LineSpacing * 3;
                        
            Vector2 NameMeasure = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.mOfficials.mPlayerToBeCarded.Info.mName));

            float Width = NameMeasure.X + 130;

            Width += Margins.X;
            Height += Margins.Y;

            rect.X = (int)((Width * Mod) - Width);

            if (!Home)
            {
                rect.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - Mod * Width);
            }

            rect.Y = (int)Height;
            rect.Width = (int)Width;
            rect.Height = Game.MenuMan.DirtyEgo.LineSpacing * 2;

            FontSpriteBatch.Draw(BackTex, rect, new Color(255, 255, 255, 128));

            Pos.X = rect.X + 40 + Margins.X;
            Pos.Y = Height + 15;

            FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo,  Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.mOfficials.mPlayerToBeCarded.Info.mName),
                Pos, new Color(81, 78, 50));


            rect.X = (int)(Pos.X + NameMeasure.X + 8);
            rect.Y = (int)Pos.Y;
            rect.Width = (int)(NameMeasure.Y * 0.6f);
            rect.Height = (int)(NameMeasure.Y * 0.9f);


            if(Game.GameMan.mOfficials.mCard == Officials.CardToGive.eFirstYellow)
            {
                FontSpriteBatch.Draw(CardTex, rect,  Color.Yellow);
            }
            else if(Game.GameMan.mOfficials.mCard == Officials.CardToGive.eSecondYellow)
            {
                FontSpriteBatch.Draw(CardTex, rect, Color.Yellow);
                rect.X += rect.Width + 2;
                Pos.X = rect.X;
                Pos.Y = rect.Y;
                FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "+", Pos, new Color(81, 78, 50));


                NameMeasure = Game.MenuMan.DirtyEgo.MeasureString("+");
                rect.X += (int)(NameMeasure.X + 2);
                FontSpriteBatch.Draw(CardTex, rect, Color.Yellow);
                rect.X += rect.Width + 2;

                Pos.X = rect.X;
                Pos.Y = rect.Y;
                FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "=", Pos, new Color(81, 78, 50));

                rect.X += (int)(NameMeasure.X + 2);
                FontSpriteBatch.Draw(CardTex, rect, Color.Red);
            }
            else
            {
                FontSpriteBatch.Draw(CardTex, rect, Color.Red);
            }
        }

        void RenderScoreOverlay()
        {
            if (mScoreDisplayTimer < 0)
            {
                return;
            }

            if (Game.GameMan.GameState == GameManager.eGameState.FullTime)
            {
                if (mScoreDisplayTimer < 2.0f)// lets hold on full time screen unless user proceeds
                {
                    mScoreDisplayTimer += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
                }

            }
            else

            {
                mScoreDisplayTimer += (float)Game.CurrentGameTime.ElapsedGameTime.TotalSeconds;
            }

            if (mScoreDisplayTimer > 5 )
            {
                mScoreDisplayTimer = -1;
                return;
            }

            bool WasInPenaltiesShootOut = false;

            if (Game.GameMan.HomeTeam.PenaltiesScore > 0 ||  Game.GameMan.AwayTeam.PenaltiesScore > 0)
            {
                WasInPenaltiesShootOut = true;
            }

            float XMod = (mScoreDisplayTimer - 1.5f) * Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;

            if(XMod > 0)
            {
                if (XMod > 2 *  Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth)
                {
                    XMod -= 2 *  Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;
                }
                else
                {
                    XMod = 0;
                }
            }

            Rectangle rect = new Rectangle();
            Vector2 Pos = new Vector2();
            Vector2 Off = new Vector2(0, 0);

            float Top = (Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.8f) - 150;

            float Scale = 1.0f;

            int MaxScorerCount = Math.Max(Game.GameMan.HomeTeam.Scorers.Count, Game.GameMan.AwayTeam.Scorers.Count);

            rect.X = (int)(-200 + XMod);
            rect.Y = (int)Top;
            rect.Width = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth + 400;
            rect.Height = (120 + (MaxScorerCount * Game.MenuMan.DirtyEgo.LineSpacing));

            if (WasInPenaltiesShootOut)
            {
                rect.Height += Game.MenuMan.DirtyEgo.LineSpacing;
            }
            
            FontSpriteBatch.Draw(BackTex, rect, new Color(255, 255, 255, 128));

            Vector2 Size = TypoNeg.MeasureString(Game.GameMan.HomeTeam.TeamScoreString);

            Pos.X  = XMod + (Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f) - 32 -  Size.X;
            Pos.Y = (Top + 20);

            FontSpriteBatch.DrawString(TypoNeg, Game.GameMan.HomeTeam.TeamScoreString, Pos, new Color(81, 78, 50));

            Pos.X = XMod + (Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f) + 32;

            FontSpriteBatch.DrawString(TypoNeg, Game.GameMan.AwayTeam.TeamScoreString, Pos, new Color(81, 78, 50));


            Size = TypoNeg.MeasureString(Game.GameMan.AwayTeam.TeamScoreString);
            
            Vector2 NameSize = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, Game.GameMan.AwayTeam.TeamDefinition.TeamName));

            Pos.X = XMod + (Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f) + 32 + 32 + Size.X;
            FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, Game.GameMan.AwayTeam.TeamDefinition.TeamName), Pos,
                new Color(81, 78, 50), 0.0f, Off, 1.0f, SpriteEffects.None, 0.0f);

            NameSize = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, Game.GameMan.HomeTeam.TeamDefinition.TeamName)) * Scale;

            Size = TypoNeg.MeasureString(Game.GameMan.HomeTeam.TeamScoreString);
            Pos.X = XMod + (Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f) - 32 - 32 - Size.X - NameSize.X;
            FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, Game.GameMan.HomeTeam.TeamDefinition.TeamName), Pos,
                new Color(81, 78, 50), 0.0f, Off, 1.0f, SpriteEffects.None, 0.0f);
            
            Pos.Y += TypoNeg.LineSpacing;

            if (WasInPenaltiesShootOut)
            {
                Vector2 PensSize = Game.MenuMan.DirtyEgo.MeasureString(Game.GameMan.HomeTeam.PenaltiesScoreString + " - " + Game.GameMan.AwayTeam.PenaltiesScoreString + " (On Pens)");
              
                Pos.X = XMod + (Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f) - (PensSize.X * 0.5f);

                FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.GameMan.HomeTeam.PenaltiesScoreString+" - "+ Game.GameMan.AwayTeam.PenaltiesScoreString + " (On Pens)", Pos,
                     new Color(81, 78, 50), 0.0f, Off, 1.0f, SpriteEffects.None, 0.0f);

                Pos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
            }

            Pos.X = XMod + (Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f) + 32;

            float ConstY = Pos.Y;

            foreach (GameManager.GoalInfo GoalInfo in Game.GameMan.AwayTeam.Scorers)
            {
                string ScorerLine = GoalInfo.Scorer.Info.mName + " ";

                int FirstMinute = 1;
                foreach(GameManager.GoalTimeInfo GTI in GoalInfo.Minutescored)
                {
                    if(FirstMinute == 0)
                    {
                        ScorerLine += ",";
                    }
                    FirstMinute = 0;
                    ScorerLine += GTI.MinuteScored;
                    if(GTI.Penalty > 0)
                    {
                        ScorerLine += "(P)";
                    }
                }


                if (GoalInfo.Scorer.mHome)
                {
                    ScorerLine += " (o.g.)";
                }

                FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, ScorerLine), Pos,
                new Color(81, 78, 50), 0.0f, Off, 1.0f, SpriteEffects.None, 0.0f);


                Pos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
            }

            Pos.Y = ConstY;
            
            Pos.X = XMod + (Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f) - 32 - Size.X;

            foreach (GameManager.GoalInfo GoalInfo in Game.GameMan.HomeTeam.Scorers)
            {
                int Index = Game.GameMan.HomeTeam.Scorers.IndexOf(GoalInfo);
                string ScorerLine = GoalInfo.Scorer.Info.mName + " ";

                int FirstMinute = 1;
                foreach (GameManager.GoalTimeInfo GTI in GoalInfo.Minutescored)
                {
                    if (FirstMinute == 0)
                    {
                        ScorerLine += ",";
                    }
                    FirstMinute = 0;
                    ScorerLine += GTI.MinuteScored;
                    if (GTI.Penalty > 0)
                    {
                        ScorerLine += "(P)";
                    }
                }

                if (!GoalInfo.Scorer.mHome)
                {
                    ScorerLine += " (o.g.)";
                }


                Size = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, ScorerLine));

                Pos.X = XMod + (Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f) - 32 - Size.X;

                FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, ScorerLine), Pos,
                new Color(81, 78, 50), 0.0f, Off, 1.0f, SpriteEffects.None, 0.0f);


                Pos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
            }
        }

        public void RenderMiniMap()
        {
            Rectangle rect = new Rectangle();
            Rectangle player_rect = new Rectangle();

            if(Game.GameSettings.CameraMode == 2)// if follow player do following minimap
            {
                  Rectangle RotatedPitchRect = new Rectangle();
                // the graphical pitch is oriented west-east which makes it very awkward to turn around when you play the game
                // from the sidelines, rotating it to be oriented north-south
                // the rotation of -1.5707964f radians is -90deg*PI/180.0
                              
                rect.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.8f);
                rect.Y = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.75f);
                rect.Width = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.1f);
                rect.Height = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.15f);

                rect.Y = rect.Y + rect.Height;
                FontSpriteBatch.Draw(mMiniMapPitch, rect, null, new Color(255, 255, 255, 255), -1.5707964f, Vector2.Zero, SpriteEffects.None, 0.0f);// - rot


                player_rect.Width = rect.Height / 15;// note now the dimensions are reversed to correspond to the real pitch
                player_rect.Height = player_rect.Width;

                RotatedPitchRect.X = rect.X;
                RotatedPitchRect.Y = rect.Y - rect.Width;
                RotatedPitchRect.Width = rect.Height;
                RotatedPitchRect.Height = rect.Width;


                foreach (Player player in Game.GameMan.HomeTeam.mPlayers)
                {
                    player_rect.X = -(player_rect.Width / 2) + RotatedPitchRect.X + (int)((1.0f - (player.GetPos().Y / Game.PitchRend.WorldDims.Y)) * RotatedPitchRect.Width);
                    player_rect.Y = -(player_rect.Height/ 2) + RotatedPitchRect.Y + RotatedPitchRect.Height - (int)((player.GetPos().X / Game.PitchRend.WorldDims.X) * RotatedPitchRect.Height);

                    if (player.mRole == Formation.ePlayerRoles.GoalKeeper)
                    {
                        FontSpriteBatch.Draw(mMiniMapPlayerMarker, player_rect, Color.Green);
                    }
                    else
                    {
                        FontSpriteBatch.Draw(mMiniMapPlayerMarker, player_rect, Color.Red);
                    }
                }

                foreach (Player player in Game.GameMan.AwayTeam.mPlayers)
                {
                    player_rect.X = -(player_rect.Width / 2) + RotatedPitchRect.X + (int)((1.0f - (player.GetPos().Y / Game.PitchRend.WorldDims.Y)) * RotatedPitchRect.Width);
                    player_rect.Y = -(player_rect.Height/ 2) + RotatedPitchRect.Y + RotatedPitchRect.Height - (int)((player.GetPos().X / Game.PitchRend.WorldDims.X) * RotatedPitchRect.Height);

                    if (player.mRole == Formation.ePlayerRoles.GoalKeeper)
                    {
                        FontSpriteBatch.Draw(mMiniMapPlayerMarker, player_rect, Color.Green);
                    }
                    else
                    {
                        FontSpriteBatch.Draw(mMiniMapPlayerMarker, player_rect, Color.Blue);
                    }
                }
            }
            else
            {
                rect.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.8f);
                rect.Y = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.75f);
                rect.Width = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.1f);
                rect.Height = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.15f);

                FontSpriteBatch.Draw(mMiniMapPitch, rect, new Color(255, 255, 255, 255));

                player_rect.Width = rect.Width  / 15;
                player_rect.Height = player_rect.Width;

                foreach (Player player in Game.GameMan.HomeTeam.mPlayers)
                {
                    player_rect.X = -(player_rect.Width / 2) + rect.X + (int)((player.GetPos().X / Game.PitchRend.WorldDims.X) * rect.Width);
                    player_rect.Y = -(player_rect.Height/ 2) + rect.Y + rect.Height - (int)((player.GetPos().Y / Game.PitchRend.WorldDims.Y) * rect.Height);

                    if(player.mRole == Formation.ePlayerRoles.GoalKeeper)
                    {
                        FontSpriteBatch.Draw(mMiniMapPlayerMarker, player_rect, Color.Green);
                    }
                    else
                    {
                        FontSpriteBatch.Draw(mMiniMapPlayerMarker, player_rect, Color.Red);
                    }
                }

                foreach (Player player in Game.GameMan.AwayTeam.mPlayers)
                {
                    player_rect.X = -(player_rect.Width / 2) + rect.X + (int)((player.GetPos().X / Game.PitchRend.WorldDims.X) * rect.Width);
                    player_rect.Y = -(player_rect.Height/ 2) + rect.Y + rect.Height - (int)((player.GetPos().Y / Game.PitchRend.WorldDims.Y) * rect.Height);

                    if( player.mRole == Formation.ePlayerRoles.GoalKeeper)
                    {
                        FontSpriteBatch.Draw(mMiniMapPlayerMarker, player_rect, Color.Green);
                    }
                    else
                    {
                        FontSpriteBatch.Draw(mMiniMapPlayerMarker, player_rect, Color.Blue);
                    }
                }
            }
        }

       void RenderStickHelper()
       {
           bool ShowArrows = true;

           if(Game.GameMan.HomeTeam.mPlayers[0].IsOurSetPiece())
           {
               if ((Game.GameMan.HomeTeam.SetPieceController == 0))
               {
                   ShowArrows = false;
               }
           }
           else
           {
               if ((Game.GameMan.AwayTeam.SetPieceController == 0))
               {
                   ShowArrows = false;
               }
           }

           Rectangle rect = new Rectangle();
           Rectangle Containingrect = new Rectangle();
           
           Vector2 Pos = new Vector2();
           Vector2 StickMeasure = new Vector2();

           float Height = TypoNeg.LineSpacing * 3;
           
           Height += Margins.Y;

           float Pad = 30;

           rect.X = (int)(Margins.X + Pad);
           rect.Y = (int)Height;
           rect.Height = rect.Width = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.05f);

           Containingrect = rect;
           Vector2 NameSize = Game.MenuMan.DirtyEgo.MeasureString("Elevation");

           Containingrect.X -= (int)Pad;
           Containingrect.Y -= (int)Pad;
           Containingrect.Width += (int)(NameSize.X + (Pad * 2));
           Containingrect.Height += (int)(NameSize.Y + (Pad * 2));

           FontSpriteBatch.Draw(BackTex, Containingrect, new Color(255, 255, 255, 158));

           Pos.X = rect.X + (rect.Width * 0.5f);
           Pos.Y = rect.Y;

           FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Power",
                Pos, new Color(81, 78, 50));

           rect.Y = rect.Y + Game.MenuMan.DirtyEgo.LineSpacing;


           if (ShowArrows)
           {
               FontSpriteBatch.Draw(StickTex, rect, Color.White);

               StickMeasure = Game.MenuMan.DirtyEgo.MeasureString("L");
               Pos.X = rect.X + (0.5f * (rect.Width - StickMeasure.X));
               Pos.Y = rect.Y + (0.5f * (rect.Height - StickMeasure.Y));

               FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "L",
                    Pos, Color.Black);
           }

           Pos.X = rect.X + rect.Width;
           Pos.Y = rect.Y + (rect.Height * 0.5f) - (Game.MenuMan.DirtyEgo.LineSpacing * 0.5f);

           FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Direction",
                Pos, new Color(81, 78, 50));


           rect.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - Margins.X - rect.Width - Pad);
           rect.Y = (int)Height;

           NameSize = Game.MenuMan.DirtyEgo.MeasureString("    Spin");
           
           Containingrect = rect;

           Containingrect.X -= (int)(Pad+NameSize.X);
           Containingrect.Y -= (int)Pad;
           Containingrect.Width += (int)(NameSize.X + (Pad * 2));
           Containingrect.Height += (int)(NameSize.Y + (Pad * 2));

           FontSpriteBatch.Draw(BackTex, Containingrect,  new Color(255, 255, 255, 158));


           NameSize = Game.MenuMan.DirtyEgo.MeasureString("Elevation");


           Pos.X = rect.X + (rect.Width * 0.5f)-NameSize.X;
           Pos.Y = rect.Y;

           FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Elevation",
                Pos, new Color(81, 78, 50));

           rect.Y = rect.Y + Game.MenuMan.DirtyEgo.LineSpacing;

           if (ShowArrows)
           {
               FontSpriteBatch.Draw(StickTex, rect, Color.White);

               Pos.X = rect.X + (0.5f * (rect.Width - StickMeasure.X));
               Pos.Y = rect.Y + (0.5f * (rect.Height - StickMeasure.Y));

               FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "R",
                    Pos, Color.Black);
           }

         NameSize = Game.MenuMan.DirtyEgo.MeasureString("    Spin");

           Pos.X = rect.X-NameSize.X;
           Pos.Y = rect.Y + (rect.Height * 0.5f) - (Game.MenuMan.DirtyEgo.LineSpacing * 0.5f);

           FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "    Spin",
               Pos, new Color(81, 78, 50));

       }
         

        public void Render()
        {
            if(!Game.RenderOSD)
            {
                return ;
            }

            if(!Game.GameMan.GameActive)
            {
                return;
            }


            bool PenaltiesShootOutActive = Game.GameMan.IsPenaltyShootOut();

            Vector2 Pos = new Vector2();
            FontSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            Color ScoreColour = new Color(81, 78, 50);
            Rectangle rect = new Rectangle();
            Vector2 Off = new Vector2(0, 0);

            if (Game.GameCamera.mMode == Camera.CameraMode.SetPiece)
            {
                RenderStickHelper();
            }

            RenderScoreOverlay();

            if (Game.GameMan.GameState == GameManager.eGameState.FullTime)
            {
                if (mScoreDisplayTimer > 1.8f)// after scoreboard slided off screen
                {
                    float Scale = 0.8f;
                    SpriteFont Typo = Game.MenuMan.MenuText;
                    float Width = 0;
                    int PadX = 8;
                    int TextX = (int)(Typo.MeasureString("Proceed").X * Scale);
                    int TextY = (int)(Typo.LineSpacing * Scale);

                    Width += (2 * PadX);
                    Width += TextY;// A Button Size is display size of the text (DPAD Button)
                    Width += TextX;// the word Proceed

                    Vector2 Pos2 = new Vector2(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f,
                                               Game.graphics.GraphicsDevice.PresentationParameters.BackBufferHeight * 0.85f);

                    Rectangle Back = new Rectangle((int)(Pos2.X - 60 - (Width * 0.5f)), (int)(Pos2.Y - TextY / 2), (int)(Width + 120), TextY*2);

                    FontSpriteBatch.Draw(BackTex, Back, new Color(255, 255, 255, 128));
               
                    Pos2.X = Pos2.X - (Width * 0.5f);

                    Pos2.X = Pos2.X + PadX;

                    Rectangle ButRect = new Rectangle((int)(Pos2.X), (int)(Pos2.Y), TextY, TextY);

                    FontSpriteBatch.Draw(Game.MenuMan.mAButtonTex, ButRect, Color.White);

                    Pos2.X = Pos2.X + (PadX + TextY);

                    FontSpriteBatch.DrawString(Typo, "Proceed", Pos2, ScoreColour, 0,
                       Vector2.Zero, Scale, SpriteEffects.None, 0.0f);
                }
            }

            RenderCardInfo();

            if (Game.GameMan.GameState != GameManager.eGameState.FullTime)
            {
                RenderMiniMap();

                float DrawScale = 0.8f;

                Vector2 ScoreSize = TypoNeg.MeasureString(Game.GameMan.AwayTeam.TeamScoreString);
                rect.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - 120 - Margins.X - ScoreSize.X -  mAwayTeamNameMeasure.X)  ;
                rect.Y = (int)(14 + Margins.Y) ;
                rect.Width = (int)(ScoreSize.X + mAwayTeamNameMeasure.X + 120);
                rect.Height = (int)(ScoreSize.Y * 1.6f);

                FontSpriteBatch.Draw(BackTex, rect, new Color(255, 255, 255, 128));

                
                rect.X = (int)(20 + Margins.X) ;
                rect.Y = (int)(14 + Margins.Y);
                rect.Width = (int)(ScoreSize.X + mHomeTeamNameMeasure.X + 120);
                rect.Height = (int)(ScoreSize.Y * 1.6f);

                FontSpriteBatch.Draw(BackTex, rect, null, new Color(255, 255, 255, 128), 0, new Vector2(0, 0), SpriteEffects.FlipVertically, 0);

           
                if (!PenaltiesShootOutActive)
                {
                    rect.X = (int)(Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f - (mTimeStringMeasure.X * 0.5f * 0.75f)); ;
                    rect.Y = (int)(18 + Margins.Y);
                    rect.Width = (int)(mTimeStringMeasure.X * 1.5f * 0.5f);
                    rect.Height = (int)(mTimeStringMeasure.Y * 0.5f + 6); 

                    FontSpriteBatch.Draw(BackTex, rect, new Color(255, 255, 255, 128));
                }

                if (mDisplayFPS)
                {
                    rect.X = (int)(20 + Margins.X);
                    rect.Y = (int)(122 + Margins.Y) ;

                    rect.Width = 250;
                    rect.Height = Game.MenuMan.DirtyEgo.LineSpacing + 26;
                    FontSpriteBatch.Draw(BackTex, rect, new Color(255, 255, 255, 188));
                }

                Pos.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - 64 - Margins.X - ScoreSize.X;
                Pos.Y = 44 + Margins.Y;

                if (PenaltiesShootOutActive)
                {
                    FontSpriteBatch.DrawString(TypoNeg, Game.GameMan.AwayTeam.PenaltiesScoreString, Pos, ScoreColour);
                }
                else
                {
                    FontSpriteBatch.DrawString(TypoNeg, Game.GameMan.AwayTeam.TeamScoreString, Pos, ScoreColour);
                }

                Pos.Y = 44 + Margins.Y;
                Pos.X = 64 + Margins.X;

                if (PenaltiesShootOutActive)
                {
                    FontSpriteBatch.DrawString(TypoNeg, Game.GameMan.HomeTeam.PenaltiesScoreString, Pos, ScoreColour);
                }
                else
                {
                    FontSpriteBatch.DrawString(TypoNeg, Game.GameMan.HomeTeam.TeamScoreString, Pos, ScoreColour);
                }


                if (!PenaltiesShootOutActive)
                {
                    Pos.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth * 0.5f;
                    Pos.Y = 24 + Margins.Y;
                    double GameTimeMSFactored = (90.0 * 60.0 / 2.0) / Game.GameMan.HalfLength;
                    int GameTimeMinutes = (int)((Game.GameMan.GameClockMS * GameTimeMSFactored) / (60000));
                    int GameTimeSeconds = (int)((Game.GameMan.GameClockMS * GameTimeMSFactored) / 1000 - (60 * GameTimeMinutes));

                    string TimeString = GameTimeMinutes.ToString().PadLeft(2, '0') + ":" + GameTimeSeconds.ToString().PadLeft(2, '0');
                    Pos.X -= mTimeStringMeasure.X * 0.5f * 0.5f;

                    FontSpriteBatch.DrawString(TypoNeg, TimeString, Pos, ScoreColour, 0, new Vector2(0, 0), 0.5f, SpriteEffects.None, 0.0f);
                }

                Pos.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - (Margins.X + 64 + ScoreSize.X + mAwayTeamNameMeasure.X + 8);
                Pos.Y = 44 + Margins.Y;
                Pos.Y += 4;
                FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.AwayTeam.TeamDefinition.TeamName), Pos, ScoreColour);


                if (Game.GameMan.GameState != GameManager.eGameState.HalfTime)
                {
                    if (PenaltiesShootOutActive)
                    {
                        ScoreSize = TypoNeg.MeasureString(Game.GameMan.AwayTeam.PenaltiesScoreString);
                    }
                    else
                    {
                        ScoreSize = TypoNeg.MeasureString(Game.GameMan.AwayTeam.TeamScoreString);
                    }

                    string DisplayName = Game.GameMan.AwayTeam.GetLastControlledPlayer().Info.mName;

                    if (PenaltiesShootOutActive)
                    {
                        DisplayName = Game.GameMan.AwayTeam.mPenaltyTakers[0].Info.mName;
                    }

                    Vector2 NameMeasure = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, DisplayName));

                    Pos.X = Game.graphics.GraphicsDevice.PresentationParameters.BackBufferWidth - (Margins.X + 64 + ScoreSize.X + (NameMeasure.X * DrawScale) + 8);
                    Pos.Y += Game.MenuMan.DirtyEgo.LineSpacing;

                    FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, DisplayName), Pos, new Color(129, 140, 94), 0.0f, Off, DrawScale, SpriteEffects.None, 0.0f);
                }

                if (PenaltiesShootOutActive)
                {
                    ScoreSize = TypoNeg.MeasureString(Game.GameMan.HomeTeam.PenaltiesScoreString);
                }
                else
                {

                    ScoreSize = TypoNeg.MeasureString(Game.GameMan.HomeTeam.TeamScoreString);
                }

                Pos.Y = 44 + Margins.Y;
                Pos.X = Margins.X + 64 + ScoreSize.X + 8;

                Pos.Y += 4;

                FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.GameMan.HomeTeam.TeamDefinition.TeamName), Pos, ScoreColour);

                if (Game.GameMan.GameState != GameManager.eGameState.HalfTime)
                {
                    string DisplayName = Game.GameMan.HomeTeam.GetLastControlledPlayer().Info.mName;

                    if (PenaltiesShootOutActive)
                    {
                        DisplayName = Game.GameMan.HomeTeam.mPenaltyTakers[0].Info.mName;
                    }

                    Pos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                    FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, DisplayName), Pos, new Color(129, 140, 94), 0.0f, Off, DrawScale, SpriteEffects.None, 0.0f);
                }
            }

            if (mDisplayFPS)
            {
                Pos.X = 50 + Margins.X;
                Pos.Y = 132 + Margins.Y;

                FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "FPS:" + Game.m_fps,
                    Pos, ScoreColour);
            }
            



            FontSpriteBatch.End();
        }
    }

}
