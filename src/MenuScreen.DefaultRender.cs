/*
 * Draws a menu screen's default layout with the XNA sprite batches: an optional background, the
 * title, a window of up to fifteen items that follows the current selection, a scroll bar when
 * there are more items, the game version, and optionally the scroll message. The background uses
 * its own Begin/End pair on one batch, and all the text and the bar are drawn inside a single
 * Begin/End pair on the font batch. The file also declares the justification, delegate and
 * prompt-flag types, and a comparer that orders league table rows.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Fitba
{
	public partial class MenuScreen
	{
		public void DefaultRender(bool HideScrollMessage)
		{
			if (IsHidden)
			{
				return;
			}

			Justification J = this.mJust;

			Rectangle r = new Rectangle();


			if (mBackTex != null)
			{
				// The bench texture is drawn at 1.95 scale and centred horizontally. With width
				// 400 and render width 1280, X = -390 + 640 = 250.
				float renScale = 1.95f;

				if (mBackTex == Game.MenuMan.Bench)
				{
					r.X = (int)((-mBackTex.Width * 0.5f * renScale) + (GetRenderWidth() * 0.5f));
					// The bottom edge lands at (60 * 1.95) - 5 = 112 pixels below the render
					// height, so the bottom 60 texture rows hang off the screen.
					r.Y = (int)(((-mBackTex.Height + 60) * renScale) + GetRenderHeight() - 5);
					r.Width = (int)(mBackTex.Width * renScale);
					r.Height = (int)(mBackTex.Height * renScale);

				}
				else
				{
					r.X = 0;
					r.Y = 0;
					r.Width = (int)GetRenderWidth();
					r.Height = (int)GetRenderHeight();
				}

				Game.MenuMan.spriteBatch.Begin();
				Game.MenuMan.spriteBatch.Draw(mBackTex, r, new Color(255, 255, 255, 255));
				Game.MenuMan.spriteBatch.End();
			}

			// Only r.X and r.Width are read later, and only for left or right justification; half
			// the frame offset is added to them.
			r.X = (int)(300 + (Game.MenuMan.CurrentScreen.mFrameOffset.X * 0.5f));
			r.Y = (int)(100 + (Game.MenuMan.CurrentScreen.mFrameOffset.Y * 0.5f));
			r.Width = 500;
			r.Height = 500;

			Game.MenuMan.FontSpriteBatch.Begin();


			Vector2 pos = new Vector2();
			if (J == Justification.eCentre)
			{
				// Centred text anchors on the render width's midpoint, not on r.
				pos.X = (GetRenderWidth() / 2); 
			}
			else if (J == Justification.eLeft)
			{
				pos.X = (r.X + 30);
			}
			else
			{
				pos.X = (r.X + r.Width - 30);
			}

			pos.Y = 120;
			Vector2 zero = new Vector2();
			zero.X = 0.0f;
			zero.Y = 0.0f;

			Vector2 diff = new Vector2();
			diff.X = 0.0f;
			// This is used as the draw origin for unselected items and the version text. A
			// negative origin shifts the text down by a fraction of the line spacing.
			diff.Y = -0.2f * Game.MenuMan.BigDirtyEgo.LineSpacing;


			Vector2 stringSize = Game.MenuMan.BigDirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, this.Title));

			Vector2 wPos = pos;
			if (J == Justification.eCentre)
			{
				wPos.X -= stringSize.X * 0.5f;
			}
			else if (J == Justification.eRight)
			{
				wPos.X -= stringSize.X;
			}

			// The text offset is added to both the title position and the base position, so the
			// items below follow the title.
			wPos.X += Game.MenuMan.CurrentScreen.mTextOffset.X;
			wPos.Y += Game.MenuMan.CurrentScreen.mTextOffset.Y;

			pos.X += Game.MenuMan.CurrentScreen.mTextOffset.X;
			pos.Y += Game.MenuMan.CurrentScreen.mTextOffset.Y;

			Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.BigDirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.BigDirtyEgo, this.Title), wPos, new Color(81, 78, 50));

			pos.Y += 70;


			// We're loads of items here
			// Skip the first N
			// and show the next Z
			// unless we hit the selected item
			// where we show a special range

			int ItemCount = Items.Count;
			int Selected = Game.MenuMan.GetCurrentSelection();

			int SkipCount = 0;

			int MaxToShow = 15;
			int NumShown = 0;

			// The window keeps the selection on its last row once it passes the fifteenth item.
			// With Selected = 20, SkipCount = 6, so items 6 to 20 are shown.
			if (Selected >= MaxToShow)
			{
				SkipCount = Selected - MaxToShow + 1;
			}

			// The track is fifteen lines tall and the thumb gets the visible fraction of it. With
			// 30 items and a line spacing of 30, the track is 450, the thumb 225, and six skipped
			// items move it down 6/30 * 450 = 90.
			if (ItemCount > MaxToShow)
			{
				// Scroll bar
				float X = (GetRenderWidth() / 2) + 230;
				float offset = 20;
				Color clr = new Color(181, 178, 150, 150);

				Rectangle r3 = new Rectangle();
				r3.Width = Game.MenuMan.MenuText.LineSpacing;
				r3.Height = Game.MenuMan.MenuText.LineSpacing * MaxToShow;
				r3.X = (int)(X + (offset * 5) + 16);
				r3.Y = (int)pos.Y;

				Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, r3, clr);

				r3.Width = (int)(r3.Width * 0.8f);
				r3.Height = (int)(((float)r3.Height * (float)MaxToShow) / (float)ItemCount);
				r3.X += (int)((float)r3.Width / 8.0f);

				// The cast keeps this from being integer division, which would round to zero.
				float fStartOffset = ((float)SkipCount / ItemCount);

				r3.Y += (int)(fStartOffset * Game.MenuMan.MenuText.LineSpacing * MaxToShow);

				Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, r3, Color.Wheat);

			}

			for (int s = 0; s < this.Items.Count; s++)
			{
				MenuItem item = this.Items[s];

				// Skipped and counted items include those with Render false. A hidden item still
				// uses one of the fifteen slots but does not advance pos.Y.
				if (SkipCount != 0)
				{
					SkipCount--;
				}
				else if (NumShown < MaxToShow)
				{
					NumShown++;

					if (item.Render == true)
					{
						stringSize = Game.MenuMan.MenuText.MeasureString(item.Description);

						wPos = pos;

						if (item.IsSelected == true)
						{
							// A selected item is drawn at full scale and centred on half its
							// width.
							if (J == Justification.eCentre)
							{
								wPos.X -= stringSize.X * 0.5f;
							}
							else if (J == Justification.eRight)
							{
								wPos.X -= stringSize.X;
							}

							Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, item.Description, wPos, new Color(81, 78, 50), 0.0f, zero, 1.0f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.0f);

							// Items that have an update function get left and right arrows, placed
							// 8 pixels after the text and 40 pixels apart.
							if (item.UpdateFunction != null)
							{
								wPos.X += stringSize.X;

								Rectangle r2 = new Rectangle();
								r2.X = (int)wPos.X + 8;
								r2.Y = (int)wPos.Y + 5;
								r2.Width = 32;
								r2.Height = 32;

								Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mLeftArrow, r2,Color.White);
								r2.X += 40;
								Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mRightArrow, r2, Color.White);
							}

						}
						else
						{
							// An unselected item is drawn at 0.8 scale, so 0.40 of its unscaled
							// width is half its drawn width.
							if (J == Justification.eCentre)
							{
								wPos.X -= stringSize.X * 0.40f;
							}
							else if (J == Justification.eRight)
							{
								wPos.X -= stringSize.X;
							}

							Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, item.Description, wPos, new Color(129,140,94), 0.0f, diff, 0.8f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.0f);
						}

						// Rows advance a fixed 40 pixels, while the scroll bar height uses the
						// font's line spacing.
						pos.Y += 40;

					}
				}
			}

            stringSize = Game.MenuMan.MenuText.MeasureString(Game.GameVersion.ToString());

            // The version is drawn at 0.5 scale, so halving the measured width right-aligns it 10
            // pixels from the edge. It is then raised 50 pixels.
            stringSize.X = stringSize.X * 0.5f;
            pos.X = GetRenderWidth() - 10 - stringSize.X;

            pos.Y = GetRenderHeight() - 10 - (stringSize.Y * 0.5f);
            pos.Y -= 50;
            Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText, Game.GameVersion.ToString(), pos, new Color(129, 140, 94), 0.0f, diff, 0.5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0.0f);


			if (HideScrollMessage == false)
			{
				RenderScrollMessage(0.6f, 0.85f);
			}



			Game.MenuMan.FontSpriteBatch.End();
		}

		public enum Justification
		{
			eLeft,
			eRight,
			eCentre,
		}

		public delegate void RenderScreenFunc(bool HideScroll);
		public delegate void UpdateScreenFunc();


		/// <summary>
		/// Each value is a separate bit, so prompts are combined with bitwise OR and tested with
		/// AND.
		/// </summary>
		[FlagsAttribute]
		public enum ePromptFlags
		{
			eSelectFlags=0x1,
			eRefreshFlags=0x2,
			eBackFlags=0x4,
			eGamerCardFlags=0x8,
			eProceedFlags=0x10,
			eChangeTeamFlags=0x20,
			eChangeStrip=0x40,
			eRenderBack=0x80,
			eCancelChanges=0x100,
			eChangeFormation=0x200,
			eGrabFlags=0x400,
			eChangeDivFlags = 0x800,
			eInviteFlags=0x1000,
			eReturn=0x2000,
            eSelectTeamFlags=0x4000,
            ePauseRotation = 0x8000,
            eResumeRotation = 0x10000,
		}

		private class LeagueStandingComparer : IComparer<MenuManager.LeagueResultsInfo>
		{
			/// <summary>
			/// When both rows are present, higher points come first. Ties are broken by higher goal
			/// difference, then more total goals, then more total wins, and finally ascending team
			/// name.
			/// </summary>
			public int Compare(MenuManager.LeagueResultsInfo Team1, MenuManager.LeagueResultsInfo Team2)
			{
				int ret = 1;


				if (Team1 != null && Team2 == null)
				{
					ret = 0;
				}
				else if (Team1 == null && Team2 != null)
				{
					ret = 0;
				}
				else if (Team1 != null && Team2 != null)
				{
					if (Team1.Points() > Team2.Points())
					{
						return -1;
					}
					else if (Team1.Points() < Team2.Points())
					{
						return 1;
					}
					else if (Team1.GoalDifference() > Team2.GoalDifference())
					{
						return -1;
					}
					else if (Team1.GoalDifference() < Team2.GoalDifference())
					{
						return 1;
					}
					else if (Team1.HomeGoalsFor + Team1.AwayGoalsFor >
						Team2.HomeGoalsFor + Team2.AwayGoalsFor)
					{
						return -1;
					}
					else if (Team1.HomeGoalsFor + Team1.AwayGoalsFor <
						Team2.HomeGoalsFor + Team2.AwayGoalsFor)
					{
						return 1;
					}
					else if (Team1.HomeWins + Team1.AwayWins >
						Team2.HomeWins + Team2.AwayWins)
					{
						return -1;
					}
					else if (Team1.HomeWins + Team1.AwayWins <
						Team2.HomeWins + Team2.AwayWins)
					{
						return 1;
					}
					else
					{
						return Team1.TeamDefinition.TeamName.CompareTo(Team2.TeamDefinition.TeamName);
					}
				}

				return ret;
			}
		}
	}
}
