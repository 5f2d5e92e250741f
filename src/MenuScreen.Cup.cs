namespace Fitba
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    public partial class MenuScreen
    {
        // Methods
        public void CupResultsRender(bool ignored)
        {
            this.DefaultRender(false);
            int num = Game.MenuMan.TeamsInComp.Count / 2;
            Vector2 position = new Vector2((((float)this.GetRenderWidth()) * 0.5f) - 300f, 200f);
            float num2 = (((float)this.GetRenderWidth()) * 0.5f) + 300f;
            Vector2 v = new Vector2();
            Vector2 vector4 = new Vector2(((float)this.GetRenderWidth()) * 0.5f, 200f);
            Game.MenuMan.FontSpriteBatch.Begin();
            Color color = new Color(0x51, 0x4e, 50);
            int num4 = 8;
            int num5 = 0;
            int num6 = 0;
            if (Game.MenuMan.ScrollPos < 0f)
            {
                Game.MenuMan.ScrollPos = 0f;
            }
            int num7 = num - num4;
            if ((Game.MenuMan.ScrollPos * 6f) > (num7 + 1))
            {
                num6 = num7;
                Game.MenuMan.ScrollPos = ((float)num7) / 6f;
            }
            else
            {
                num6 = (int)(Game.MenuMan.ScrollPos * 6f);
            }
            if (num > num4)
            {
                Color wheat = Color.Wheat;
                Color color3 = new Color(0xb5, 0xb2, 150, 150);
                Rectangle rectangle = new Rectangle();
                rectangle.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                rectangle.Height = (int)((Game.MenuMan.DirtyEgo.LineSpacing * 1.8f) * num4);
                rectangle.X = (int)(num2 + 16f);
                rectangle.Y = (int)position.Y;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, rectangle, color3);
                rectangle.Width = (int)(rectangle.Width * 0.8f);
                rectangle.Height = (int)((rectangle.Height * ((float)num4)) / ((float)num));
                rectangle.X += (int)(rectangle.Width / 8);
                float num8 = ((float)num6) / ((float)num);
                rectangle.Y += (int)(((num8 * Game.MenuMan.DirtyEgo.LineSpacing) * 1.8f) * num4);
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, rectangle, wheat);
            }
            for (int i = 0; i < num; i++)
            {
                if (num6 > 0)
                {
                    num6--;
                }
                else if (num5 < num4)
                {
                    num5++;
                    vector4.Y = position.Y;
                    v.Y = position.Y;
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].HomeTeamIndex].TeamName), position, color);
                    if (((i * 2) + 1) >= Game.MenuMan.TeamsInComp.Count)
                    {
                        Vector2 vector5 = Game.MenuMan.DirtyEgo.MeasureString("Bye");
                        v.X = num2 - vector5.X;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Bye", v, color);
                    }
                    else
                    {
                        Vector2 vector6;
                        if (Game.MenuMan.CompResults[i].ExtraTimePlayed)
                        {
                            vector6 = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CompResults[i].HomeScore.ToString() + "-" + Game.MenuMan.CompResults[i].AwayScore.ToString() + " (AET)");
                        }
                        else
                        {
                            vector6 = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CompResults[i].HomeScore.ToString() + "-" + Game.MenuMan.CompResults[i].AwayScore.ToString());
                        }
                        vector4.X = (((float)this.GetRenderWidth()) * 0.5f) - (vector6.X * 0.5f);
                        if (Game.MenuMan.CompResults[i].ExtraTimePlayed)
                        {
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CompResults[i].HomeScore.ToString() + "-" + Game.MenuMan.CompResults[i].AwayScore.ToString() + " (AET)", vector4, color);
                        }
                        else
                        {
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CompResults[i].HomeScore.ToString() + "-" + Game.MenuMan.CompResults[i].AwayScore.ToString(), vector4, color);
                        }
                        Vector2 vector7 = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].AwayTeamIndex].TeamName));
                        v.X = num2 - vector7.X;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].AwayTeamIndex].TeamName), v, color);
                    }
                    if ((Game.MenuMan.CompResults[i].HomePensScored > 0) || (Game.MenuMan.CompResults[i].AwayPensScored > 0))
                    {
                        position.Y += Game.MenuMan.DirtyEgo.LineSpacing * 0.8f;
                        vector4.Y = position.Y;
                        Vector2 vector8 = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CompResults[i].HomePensScored.ToString() + "-" + Game.MenuMan.CompResults[i].AwayPensScored.ToString() + " (On Pens)");
                        vector4.X = (((float)this.GetRenderWidth()) * 0.5f) - (((vector8.X * 0.8f) * 0.5f));
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CompResults[i].HomePensScored.ToString() + "-" + Game.MenuMan.CompResults[i].AwayPensScored.ToString() + " (On Pens)", vector4, color, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        position.Y += Game.MenuMan.DirtyEgo.LineSpacing * 0.8f;
                    }
                    position.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                }
            }
            vector4.Y += 70f;
            bool woncompo = true;
            bool flag2 = true;
            if ((Game.MenuMan.CompResults[0].HomePensScored + Game.MenuMan.CompResults[0].HomeScore) > (Game.MenuMan.CompResults[0].AwayPensScored + Game.MenuMan.CompResults[0].AwayScore))
            {
                if (Game.MenuMan.TeamSelectAllowHomeTeamChoice)
                {
                    flag2 = true;
                }
                else
                {
                    flag2 = false;
                    woncompo = false;
                }
            }
            else if (Game.MenuMan.TeamSelectAllowAwayTeamChoice)
            {
                flag2 = true;
            }
            else
            {
                flag2 = false;
                woncompo = false;
            }
            float num9 = 0.8f;
            position.Y += Game.MenuMan.MenuText.LineSpacing;
            if ((!flag2 && (this != Game.MenuMan.LeagueResultsScreen)))
            {
                foreach (string str in this.DemoCompInfoStrings)
                {
                    Vector2 vector3 = Game.MenuMan.MenuText.MeasureString(str);
                    position.X = (((float)this.GetRenderWidth()) * 0.5f) - (((vector3.X * 0.5f) * num9));
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, str, position, color, 0f, Vector2.Zero, num9, SpriteEffects.None, 0f);
                    position.Y += Game.MenuMan.MenuText.LineSpacing * num9;
                }
            }
            if (Game.MenuMan.TeamsInComp.Count <= 2)
            {
                woncompo = false;
                if (flag2)
                {
                    foreach (string str2 in this.DemoCompoStrings)
                    {
                        Vector2 vector9 = Game.MenuMan.MenuText.MeasureString(str2);
                        position.X = (((float)this.GetRenderWidth()) * 0.5f) - ((((vector9.X * 0.5f) * num9)));
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, str2, position, color, 0f, Vector2.Zero, num9, SpriteEffects.None, 0f);
                        position.Y += Game.MenuMan.MenuText.LineSpacing * num9;
                    }
                }
            }
            vector4.Y = position.Y;
            Vector2 vector10 = Game.MenuMan.DirtyEgo.MeasureString("Next Round");
            vector4.X = (((float)this.GetRenderWidth()) * 0.5f) - (vector10.X * 0.5f);
            Rectangle destinationRectangle = new Rectangle();
            destinationRectangle.X = (int)(vector4.X - (Game.MenuMan.BigDirtyEgo.LineSpacing + 8));
            destinationRectangle.Y = (int)vector4.Y;
            destinationRectangle.Height = Game.MenuMan.BigDirtyEgo.LineSpacing;
            destinationRectangle.Width = destinationRectangle.Height;
            if (Game.GameMan.NumPadsConnected() > 0)
            {
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mAButtonTex, destinationRectangle, Color.White);
                destinationRectangle.X -= Game.MenuMan.BigDirtyEgo.LineSpacing + 8;
            }
            if (woncompo || (this == Game.MenuMan.LeagueResultsScreen))
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, "Next Round", vector4, color);
            }
            else
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, "Main Menu", vector4, color);
            }
            Game.MenuMan.FontSpriteBatch.End();
        }

        public void CupOptionsRender(bool ignored)
        {
            this.DefaultRender(false);
            Vector2 position = new Vector2((((float)this.GetRenderWidth()) * 0.5f) + 100f, 190f);
            Game.MenuMan.FontSpriteBatch.Begin();
            int num = 0;
            MenuItem item = Game.MenuMan.CurrentScreen.Items[num++];
            if (item.IsSelected)
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.NumTeamsInComp.ToString(), position, new Color(0x51, 0x4e, 50));
            }
            else
            {
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.NumTeamsInComp.ToString(), position, new Color(0x81, 140, 0x5e));
            }
            position.Y += 40f;
            Game.MenuMan.FontSpriteBatch.End();
        }

        public void CupInfoRender(bool ignored)
        {
            this.DefaultRender(false);
            int num = Game.MenuMan.TeamsInComp.Count / 2;
            Vector2 position = new Vector2((((float)this.GetRenderWidth()) * 0.5f) - 300f, 200f);
            float num2 = (((float)this.GetRenderWidth()) * 0.5f) + 300f;
            Vector2 v = new Vector2();
            Vector2 vector4 = new Vector2(((float)this.GetRenderWidth()) * 0.5f, 200f);
            Game.MenuMan.FontSpriteBatch.Begin();
            Rectangle rectangle = new Rectangle();
            float num4 = 20f;
            rectangle.Width = rectangle.Height = (int)num4;
            Color color = new Color(0x51, 0x4e, 50);
            int num5 = 14;
            int num6 = 0;
            int num7 = 0;
            if (Game.MenuMan.ScrollPos < 0f)
            {
                Game.MenuMan.ScrollPos = 0f;
            }
            int num8 = num - num5;
            if ((Game.MenuMan.ScrollPos * 6f) > (num8 + 1))
            {
                num7 = num8;
                Game.MenuMan.ScrollPos = ((float)num8) / 6f;
            }
            else
            {
                num7 = (int)(Game.MenuMan.ScrollPos * 6f);
            }
            if (num > num5)
            {
                Color wheat = Color.Wheat;
                Color color3 = new Color(0xb5, 0xb2, 150, 150);
                Rectangle rectangle3 = new Rectangle();
                rectangle3.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                rectangle3.Height = Game.MenuMan.DirtyEgo.LineSpacing * num5;
                rectangle3.X = (int)(num2 + 16f);
                rectangle3.Y = (int)position.Y;
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, rectangle3, color3);
                rectangle3.Width = (int)(rectangle3.Width * 0.8f);
                rectangle3.Height = (int)((rectangle3.Height * ((float)num5)) / ((float)num));
                rectangle3.X += (int)(rectangle3.Width / 8);
                float num9 = ((float)num7) / ((float)num);
                rectangle3.Y += (int)((num9 * Game.MenuMan.DirtyEgo.LineSpacing) * num5);
                Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, rectangle3, wheat);
            }
            for (int i = 0; i < num; i++)
            {
                if (num7 > 0)
                {
                    num7--;
                }
                else if (num6 < num5)
                {
                    num6++;
                    vector4.Y = position.Y;
                    v.Y = position.Y;
                    if (Game.MenuMan.CompResults[i].HomeTeamIndex == 0)
                    {
                        Vector2 vector5 = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].HomeTeamIndex].TeamName));
                        rectangle.X = (int)((position.X + vector5.X) + num4);
                        rectangle.Y = (int)position.Y;
                        Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mPadTex, rectangle, color);
                    }
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].HomeTeamIndex].TeamName), position, color);
                    Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Vs", vector4, color);
                    if (((i * 2) + 1) >= Game.MenuMan.TeamsInComp.Count)
                    {
                        Vector2 vector6 = Game.MenuMan.DirtyEgo.MeasureString("Bye");
                        v.X = num2 - vector6.X;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Bye", v, color);
                    }
                    else
                    {
                        Vector2 vector7 = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].AwayTeamIndex].TeamName));
                        v.X = num2 - vector7.X;
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo, Game.MenuMan.TeamsInComp[Game.MenuMan.CompResults[i].AwayTeamIndex].TeamName), v, color);
                        if (Game.MenuMan.CompResults[i].AwayTeamIndex == 0)
                        {
                            rectangle.X = (int)((num2 - vector7.X) - (num4 * 2f));
                            rectangle.Y = (int)position.Y;
                            Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mPadTex, rectangle, color);
                        }
                    }
                    position.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                }
            }
            Game.MenuMan.FontSpriteBatch.End();
        }

        public bool IsAlreadySelected(TeamDef TD)
        {
            for (int i = 0; i < Game.MenuMan.TeamsInComp.Count; i++)
            {
                if (Game.MenuMan.TeamsInComp[i] == TD)
                {
                    return true;
                }
            }
            return false;
        }

        private int GetDivIndexForTeam(int Index)
        {
            int num = 0;
            if (Index >= Game.GameMan.TeamDefinitions.Count)
            {
                return 0;
            }
            for (int i = 0; i < Game.GameMan.TeamDefinitions.Count; i++)
            {
                if (i == Index)
                {
                    return num;
                }
                if (Game.GameMan.TeamDefinitions[i].LeagueName == Game.GameMan.TeamDefinitions[Index].LeagueName)
                {
                    num++;
                }
            }
            return num;
        }

        public void ChoiceScreenRender(bool ignored)
        {
            if (!this.IsHidden)
            {
                Justification mJust = this.mJust;
                Rectangle rectangle = new Rectangle();
                rectangle.X = 300;
                rectangle.Y = 100;
                rectangle.Width = 500;
                rectangle.Height = 500;
                Game.MenuMan.FontSpriteBatch.Begin();
                Vector2 position = new Vector2();
                if (mJust == Justification.eCentre)
                {
                    position.X = ((float)this.GetRenderWidth()) / 2f;
                }
                else if (mJust == Justification.eLeft)
                {
                    position.X = rectangle.X + 30;
                }
                else
                {
                    position.X = (rectangle.X + rectangle.Width) - 30;
                }
                position.Y = 120f;
                Vector2 origin = new Vector2();
                origin.X = 0f;
                origin.Y = 0f;
                Vector2 vector4 = new Vector2();
                vector4.X = 0f;
                vector4.Y = -0.2f * Game.MenuMan.BigDirtyEgo.LineSpacing;
                Vector2 vector5 = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, this.Title));
                Vector2 vector6 = position;
                if (mJust == Justification.eCentre)
                {
                    vector6.X -= vector5.X * 0.5f;
                }
                else if (mJust == Justification.eRight)
                {
                    vector6.X -= vector5.X;
                }
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, this.Title, vector6, new Color(0x51, 0x4e, 50));
                position.Y += 70f;
                int num = 0;
                foreach (MenuItem item in this.Items)
                {
                    vector5 = Game.MenuMan.MenuText.MeasureString(item.Description);
                    vector6 = position;
                    if (item.IsSelected)
                    {
                        if (mJust == Justification.eCentre)
                        {
                            vector6.X -= vector5.X * 0.5f;
                        }
                        else if (mJust == Justification.eRight)
                        {
                            vector6.X -= vector5.X;
                        }
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, item.Description, vector6, new Color(0x51, 0x4e, 50), 0f, origin, 1f, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        if (mJust == Justification.eCentre)
                        {
                            vector6.X -= vector5.X * 0.4f;
                        }
                        else if (mJust == Justification.eRight)
                        {
                            vector6.X -= vector5.X;
                        }
                        Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, item.Description, vector6, new Color(0x81, 140, 0x5e), 0f, vector4, 0.8f, SpriteEffects.None, 0f);
                    }
                    if (num == 0)
                    {
                        position.Y += 30f;
                        vector6 = position;
                        if (this == Game.MenuMan.LeagueChoiceScreen)
                        {
                            string text = "Week " + (Game.MenuMan.CurrLeagueCompInfo.WeekNo + 1).ToString() + " Playing as " + Game.MenuMan.CurrLeagueCompInfo.LeagueTeamInfo[0].TeamName;
                            vector5 = Game.MenuMan.MenuText.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.MenuText, text));
                            vector6.X = position.X - (vector5.X * 0.3f);
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.GetSafeString(Game.MenuMan.MenuText, text), vector6, new Color(0x81, 140, 0x5e), 0f, vector4, 0.6f, SpriteEffects.None, 0f);
                        }
                        else
                        {
                            string text2 = Game.MenuMan.GetRoundName2(Game.MenuMan.SavedCupCompInfo.NumTeamsLeft, Game.MenuMan.SavedCupCompInfo.NumTeams) + " Playing as " + Game.MenuMan.SavedCupCompInfo.CupTeamInfo[0].TeamName;
                            vector5 = Game.MenuMan.MenuText.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.MenuText, text2));
                            vector6.X = position.X - (vector5.X * 0.3f);
                            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.GetSafeString(Game.MenuMan.MenuText, text2), vector6, new Color(0x81, 140, 0x5e), 0f, vector4, 0.6f, SpriteEffects.None, 0f);
                        }
                    }
                    position.Y += 40f;
                    num++;
                }
                vector5 = Game.MenuMan.MenuText.MeasureString(Game.GameVersion.ToString());
                vector5.X *= 0.5f;
                position.X = (this.GetRenderWidth() - 10) - vector5.X;
                position.Y = (this.GetRenderHeight() - 10) - (vector5.Y * 0.5f);
                position.Y -= 50f;
                Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.MenuMan.GetSafeString(Game.MenuMan.MenuText, Game.GameVersion.ToString()), position, new Color(0x81, 140, 0x5e), 0f, vector4, 0.5f, SpriteEffects.None, 0f);
                Game.MenuMan.FontSpriteBatch.End();
            }
        }
    }
}
