/*
 * Draws and updates several menu pages: a scrollable league table with home and away columns, a
 * credits page, per-item hint text, an options page showing current setting values, and a blinking
 * continue prompt. Every render method wraps its drawing in a FontSpriteBatch Begin/End pair, so
 * anything drawn through that batch, such as RenderPrompts, has to run between them. All but the
 * credits page call DefaultRender first, so their text lands on top of the base menu. Fonts,
 * textures, ScrollPos, the standings and the screen timer are all read from Game.MenuMan. Both
 * update methods run DefaultUpdate, and the rant screen also fires the first item's action when
 * Start is pressed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fitba
{
public partial class MenuScreen
{
//-------------

public void LeagueTableRender(bool ignored)
{
	// Draws the base menu, then the league table over it: group labels, column headers, a scroll
	// bar when the league has more than 16 teams, and up to 16 team rows starting at the scroll
	// offset. Row i reads CurrLeagueStandings[i], so that list must hold at least
	// TeamsInComp.Count entries, in table order.
	DefaultRender(false);
	
	// leagueCount comes from TeamsInComp, not from the standings list, and it drives the scroll
	// limits, the thumb size and the row loop.
	int leagueCount = Game.MenuMan.TeamsInComp.Count;
	
	//position for first team name
	Vector2 currPos = new Vector2((GetRenderWidth()* 0.5f) - 300f, 200f);
	// numpos is the cursor for the numeric columns. Its X is reset to PtsX on each row and then
	// stepped left once per column.
	Vector2 numpos = new Vector2((GetRenderWidth()* 0.5f) , 200f);
	
	Game.MenuMan.FontSpriteBatch.Begin();
	
	//first sort out headers
	float PtsX = ((float)(GetRenderWidth()* 0.5f))  + 150f+200f;
	// PtsX is the right edge of the points column, 350 right of centre (990 on a 1280-wide
	// target), and every header and number is right-aligned against an offset from it. headerSpace
	// is also the side length of the marker square and its gap from the name.
	float headerSpace = 20f;
	
	Rectangle padRec = new Rectangle();
	padRec.Width = padRec.Height = (int)headerSpace;
	// The darker c is used for team names, points and the marker square. The lighter cG is used
	// for headers, rank numbers and the other stats.
	Color c = new Color((byte)81, (byte)78, (byte)50);
	Color cG = new Color((byte)120, (byte)118, (byte)80);
	
	Vector2 helper = new Vector2();
	int leagueDisplayCount = 16;
	int count = 0;
	int pos = 0;
	
	if (Game.MenuMan.ScrollPos < 0)
	{
		Game.MenuMan.ScrollPos = 0;
	}
	
	// maxPos is how many rows can be skipped so that the last team lands on the last visible row.
	int maxPos = leagueCount - leagueDisplayCount;
	
	// ScrollPos counts in steps of six rows. Example: 20 teams gives maxPos 4, and ScrollPos 1
	// gives 6 > 5, so pos becomes 4 and ScrollPos is written back as 0.667. With fewer than 16
	// teams maxPos is negative, so pos is set negative and rows start from the top, because the
	// skip branch below only runs while pos > 0.
	if (((Game.MenuMan.ScrollPos * 6) > maxPos + 1))
	{
		pos = maxPos;
		Game.MenuMan.ScrollPos = maxPos/6f;
	}
	else
	{
		pos = (int)(Game.MenuMan.ScrollPos * 6);
	}
	
	// The Home and Away group labels sit one line above the column headers, and the Y is restored
	// afterwards.
	currPos.Y -= Game.MenuMan.DirtyEgo.LineSpacing;
	helper = Game.MenuMan.DirtyEgo.MeasureString("Away");
	// "Away" is centred on PtsX - 97.5.
	currPos.X = (PtsX - 35f - 62.5f) - helper.X * 0.5f;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Away",currPos, cG);
	
	helper = Game.MenuMan.DirtyEgo.MeasureString("Home");
	// "Home" is centred on PtsX - 257.5.
	currPos.X = (PtsX - 70f - 137.5f - 50f) - helper.X * 0.5f;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "Home", currPos, cG);
	
	currPos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
	
	// Header offsets from PtsX are PTS 0, GD 40, away A/F/L/D/W 65 to 165 in steps of 25, home
	// A/F/L/D/W 205 to 305, and P 345. These must stay in step with the numpos decrements in the
	// row loop, or the numbers drift from their headers.
	helper = Game.MenuMan.DirtyEgo.MeasureString("PTS");
	currPos.X = PtsX - helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "PTS",currPos, cG);
	
	helper = Game.MenuMan.DirtyEgo.MeasureString("GD");
	currPos.X = PtsX - 40f - helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "GD",currPos, cG);

	
	
	helper = Game.MenuMan.DirtyEgo.MeasureString("A");
	currPos.X = PtsX - 40f - 25f - helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "A",currPos, cG);

	helper = Game.MenuMan.DirtyEgo.MeasureString("F");
	currPos.X = PtsX - 40f - 50f - helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "F",currPos, cG);

	helper = Game.MenuMan.DirtyEgo.MeasureString("L");
	currPos.X = PtsX - 40f - 75f - helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "L",currPos, cG);
	
	helper = Game.MenuMan.DirtyEgo.MeasureString("D");
	currPos.X = PtsX - 40f - 100f- helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "D",currPos, cG);
	
	helper = Game.MenuMan.DirtyEgo.MeasureString("W");
	currPos.X = PtsX - 40f - 125f - helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "W",currPos, cG);
	
	
	// The home block starts 40 further left than the away W column, which matches the 40 px step
	// before the home numbers.
	helper = Game.MenuMan.DirtyEgo.MeasureString("A");
	currPos.X = PtsX - 80f - 25f - 100f- helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "A",currPos, cG);

	helper = Game.MenuMan.DirtyEgo.MeasureString("F");
	currPos.X = PtsX - 80f - 25f - 125f - helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "F",currPos, cG);

	helper = Game.MenuMan.DirtyEgo.MeasureString("L");
	currPos.X = PtsX - 80f - 25f - 150f - helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "L",currPos, cG);
	
	helper = Game.MenuMan.DirtyEgo.MeasureString("D");
	currPos.X = PtsX - 80f- 25f - 175f- helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "D",currPos, cG);
	
	helper = Game.MenuMan.DirtyEgo.MeasureString("W");
	currPos.X = PtsX - 80f - 25f - 200f - helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "W",currPos, cG);
	
	helper = Game.MenuMan.DirtyEgo.MeasureString("P");
	currPos.X = PtsX - 120f - 25f - 200f - helper.X ;
	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, "P",currPos, cG);
	
	//next draw scrollbar
	currPos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
	Color cBright;
	Color cBack;
	Rectangle recScroll;
	float tarprog;
	
	// The scroll bar is drawn only when not every team fits in the visible rows.
	if (leagueCount > leagueDisplayCount)
	{
		cBright = Color.Wheat;
		cBack = new Color((byte)181, (byte)178, (byte)150, (byte)(150)); 
		recScroll = new Rectangle();
		recScroll.Width = Game.MenuMan.DirtyEgo.LineSpacing;
		// The track is one line wide and 16 lines tall, placed 16 px right of the points column
		// and starting level with the first row.
		recScroll.Height = (int)(Game.MenuMan.DirtyEgo.LineSpacing * leagueDisplayCount * 1f);
		recScroll.X = (int)(PtsX + 16);
		recScroll.Y = (int)currPos.Y;
		Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, recScroll, cBack);
		
		// The thumb is 80% of the track width, shifted right by an eighth of that new width. Its
		// height is the track height times 16/leagueCount, and it is offset down by
		// pos/leagueCount of the track. Example: 20 teams with LineSpacing 30 gives a 480 track
		// and a 384 thumb, and pos 4 offsets it by 96, so its bottom meets the end of the track.
		recScroll.Width = (int)(recScroll.Width * 0.8f);
		recScroll.Height = (int)((float)recScroll.Height * (float)leagueDisplayCount/(float)(leagueCount));
		recScroll.X += (int)((float)recScroll.Width/8f);
		tarprog = (float)pos / (float)leagueCount;
		recScroll.Y = (int)(recScroll.Y + (tarprog * Game.MenuMan.DirtyEgo.LineSpacing * leagueDisplayCount* 1f));
		Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.ScrollBar, recScroll, cBright);
	}
	
	// The first pos entries are consumed by counting pos down, then up to 16 rows are drawn. The
	// rank shown is i+1, so ranks stay true while scrolled.
	for (int i = 0;i < leagueCount; i++)
	{
		if (pos > 0) 
		{
			pos--;
			continue;
		}
	    else if (count >= leagueDisplayCount) 
		{
			break;
		}
	
		// The name X is reset every row because the previous row moved currPos.X left to draw its
		// rank.
		currPos.X = (GetRenderWidth()* 0.5f) - 300f;
		count++;
		
		helper = Game.MenuMan.DirtyEgo.MeasureString((i + 1).ToString());

		//draw string
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,Game.MenuMan.CurrLeagueStandings[i].TeamDefinition.TeamName),currPos,c);
		
		//draw position
		currPos.X = currPos.X - (8 + helper.X);
		// The rank is right-aligned 8 px left of the name, and currPos.X now holds the rank's left
		// edge.
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, (i + 1).ToString(),currPos,cG);
		
		// The row whose TeamDefinition equals TeamsInComp[0] gets the marker square.
		if (Game.MenuMan.TeamsInComp[0] == Game.MenuMan.CurrLeagueStandings[i].TeamDefinition)
		{
			//find width
			helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.GetSafeString(Game.MenuMan.DirtyEgo,Game.MenuMan.CurrLeagueStandings[i].TeamDefinition.TeamName));
			
			// The square's X is measured from the rank's left edge held in currPos.X, plus the
			// name width and 20 px.
			padRec.X = (int)(currPos.X + helper.X + headerSpace);
			padRec.Y = (int)currPos.Y;
			Game.MenuMan.FontSpriteBatch.Draw(Game.MenuMan.mPadTex,padRec,c);
		}
		
		// numpos takes this row's Y, so the numbers share the name's baseline.
		numpos.Y = currPos.Y;
		
		numpos.X = PtsX;
		
		//cache
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].Points().ToString());
		//now draw string
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].Points().ToString(),new Vector2(numpos.X - helper.X, numpos.Y),c);
		 //goal difference
		 numpos.X -= 40f;
		// Goal difference is right-aligned at PtsX - 40. Each later subtraction moves to the next
		// column's right edge, in the same order as the headers.
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].GoalDifference().ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].GoalDifference().ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		
		numpos.X -= 25f;
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].AwayGoalsAgainst.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].AwayGoalsAgainst.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		numpos.X -= 25f;
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].AwayGoalsFor.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].AwayGoalsFor.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		numpos.X -= 25f;
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].AwayLosses.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].AwayLosses.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		numpos.X -= 25f;
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].AwayDraws.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].AwayDraws.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		numpos.X -= 25f;
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].AwayWins.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].AwayWins.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		// The 40 px step here opens the gap between the away and home blocks, as the headers do.
		numpos.X -= 40f;
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].HomeGoalsAgainst.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].HomeGoalsAgainst.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		numpos.X -= 25f;
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].HomeGoalsFor.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].HomeGoalsFor.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		numpos.X -= 25f;
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].HomeLosses.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].HomeLosses.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		numpos.X -= 25f;
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].HomeDraws.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].HomeDraws.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		numpos.X -= 25f;
		helper = Game.MenuMan.DirtyEgo.MeasureString(Game.MenuMan.CurrLeagueStandings[i].HomeWins.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, Game.MenuMan.CurrLeagueStandings[i].HomeWins.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);
		
		numpos.X -= 40f;
		// Games played is the sum of the six home and away win, draw and loss counts,
		// right-aligned under P at PtsX - 345.
		int games = (int)(Game.MenuMan.CurrLeagueStandings[i].HomeDraws + Game.MenuMan.CurrLeagueStandings[i].HomeLosses + Game.MenuMan.CurrLeagueStandings[i].HomeWins + Game.MenuMan.CurrLeagueStandings[i].AwayLosses + Game.MenuMan.CurrLeagueStandings[i].AwayWins + Game.MenuMan.CurrLeagueStandings[i].AwayDraws );
		helper = Game.MenuMan.DirtyEgo.MeasureString(games.ToString());
		Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.DirtyEgo, games.ToString(),new Vector2(numpos.X - helper.X, numpos.Y),cG);

		
		currPos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
	}
	
	// Every string and texture above goes through this one batch, so they must all come before
	// End.
	Game.MenuMan.FontSpriteBatch.End(); 
}
//-------------

public void CreditMenuRender(bool ignored)
{
// Draws each line of the first CreditMenuStrings entry centred at scale 0.8, starting at y 100,
// without calling DefaultRender.
string[] displayLines = CreditMenuStrings[0];
	
	Game.MenuMan.FontSpriteBatch.Begin();
		Vector2 v = new Vector2();
		v.Y = 100;
		Vector2 origin = new Vector2();
		origin.X = origin.Y = 0;
		float scale = 0.8f;
		
		foreach (string s in displayLines)
		{
			//measure
			Vector2 measured = Game.MenuMan.MenuText.MeasureString(s);
			
			v.X = GetRenderWidth()/2;
			// Centring uses the scaled width. Example: a 500 px line drawn at 0.8 is 400 wide, so
			// it starts 200 left of centre. The line advance below is scaled the same way.
			v.X -= measured.X * 0.5f * scale;
			
			Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText,s,v,new Color((byte)81, (byte)78, (byte)50),0,origin,scale,SpriteEffects.None,0);
			v.Y += Game.MenuMan.MenuText.LineSpacing * scale;
		}
	
	Game.MenuMan.FontSpriteBatch.End(); 
} 

//-------------

public void HintMenuRender(bool ignored)
{
	// Draws the base menu with DefaultRender(true). Then, for each selected item, it draws the
	// hint lines from HintMenuStrings at that item's index, so that array needs an entry for every
	// item index that can be selected.
	DefaultRender(true);
	
 	for (int i = 0; i < Items.Count; i++) 
	{
		if (Items[i].IsSelected)
		{
		    string[] displayLines = HintMenuStrings[i];
			
		    Game.MenuMan.FontSpriteBatch.Begin();
		        Vector2 v = new Vector2();
		        v.Y = 660;
		        Vector2 origin = new Vector2();
		        origin.X = origin.Y = 0;
			
		        // The panel starts at y 600 and is the render height minus 650 tall, with alpha
		        // 200. The hint text starts at y 660, unscaled and centred.
		        Rectangle recback = new Rectangle();
				recback.X = 0;
				recback.Y = 600;
				recback.Width = (int)GetRenderWidth(); 
				recback.Height = (int)(GetRenderHeight() - 650); 
		        Game.MenuMan.FontSpriteBatch.Draw(
					Game.MenuMan.mMenuBack, 
					recback,
					new Color((byte)255, (byte)255, (byte)255, (byte)(200)));
		        
		        foreach (string s in displayLines)
		        {
		        	//measure
		        	Vector2 measured = Game.MenuMan.MenuText.MeasureString(s);
		        	
		        	v.X = GetRenderWidth()/2;
		        	v.X -= measured.X * 0.5f;
		        	
		        	Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText,s,v,new Color((byte)81, (byte)78, (byte)50),0,origin,1f,SpriteEffects.None,0);
		        	v.Y += Game.MenuMan.MenuText.LineSpacing;
		        }
		    Game.MenuMan.FontSpriteBatch.End(); 
		}
	}
} 


//-------------

public void OptionsMenuRender(bool ignored)
{
	//first draw background with middle text input
	DefaultRender(false);
	
	// Values are drawn in a column 100 right of centre, from y 190 in 40 px steps, for Items 0 to
	// 3 in order: rumble, difficulty, camera name and half length. Items must hold at least four
	// entries in that order. The selected item's value uses the darker colour and the others use
	// the lighter one.
	Vector2 currPos = new Vector2(GetRenderWidth()*0.5f + 100,190);
	
	Game.MenuMan.FontSpriteBatch.Begin();

	int count = 0;
	// The post-increment on count walks the items in the same order as the rows.
	MenuItem item = Items[count++];
	if (item.IsSelected)
	{
		if (Game.GameSettings.RumbleOn)
		{
		    Game.MenuMan.FontSpriteBatch.DrawString(
				Game.MenuMan.MenuText,
				  "On",
				   currPos,
				   new Color((byte)81, (byte)78, (byte)50)
			);  
	    }
		else
		{
		    Game.MenuMan.FontSpriteBatch.DrawString(
				Game.MenuMan.MenuText,
				  "Off",
				   currPos,
				   new Color((byte)81, (byte)78, (byte)50)
			);  
	    }
	}
	else
	{
		if (Game.GameSettings.RumbleOn)
		{
		    Game.MenuMan.FontSpriteBatch.DrawString(
				Game.MenuMan.MenuText,
				  "On",
				   currPos,
				   new Color((byte)129, (byte)140, (byte)94)
			);  
	    }
		else
		{
		    Game.MenuMan.FontSpriteBatch.DrawString(
				Game.MenuMan.MenuText,
				  "Off",
				   currPos,
				   new Color((byte)129, (byte)140, (byte)94)
			);  
	    }
	}
	   
	currPos.Y += 40;
	item = Items[count++];
	//draw current
	if (item.IsSelected)
	{
		// Any difficulty other than eEasy shows "Hard".
		if (Game.GameSettings.DifficultyLevel == Settings.Difficulty.eEasy)
		{
		    Game.MenuMan.FontSpriteBatch.DrawString(
				Game.MenuMan.MenuText,
				  "Easy",
				   currPos,
				   new Color((byte)81, (byte)78, (byte)50)
			);  
	    }
		else
		{
		    Game.MenuMan.FontSpriteBatch.DrawString(
				Game.MenuMan.MenuText,
				  "Hard",
				   currPos,
				   new Color((byte)81, (byte)78, (byte)50)
			);  
	    }
	}
	else
	{
		if (Game.GameSettings.DifficultyLevel == Settings.Difficulty.eEasy)
		{
		    Game.MenuMan.FontSpriteBatch.DrawString(
				Game.MenuMan.MenuText,
				  "Easy",
				   currPos,
				   new Color((byte)129, (byte)140, (byte)94)
			);  
	    }
		else
		{
		    Game.MenuMan.FontSpriteBatch.DrawString(
				Game.MenuMan.MenuText,
				  "Hard",
				   currPos,
				   new Color((byte)129, (byte)140, (byte)94)
			);  
	    }
		
	}
	   
	currPos.Y += 40;
	item = Items[count++];
	if (item.IsSelected)
	{
		Game.MenuMan.FontSpriteBatch.DrawString(
			Game.MenuMan.MenuText,
			  Game.GameCamera.GetCameraName(),
			   currPos,				new Color((byte)81, (byte)78, (byte)50)
		);
	}
	else
	{
		Game.MenuMan.FontSpriteBatch.DrawString(
			Game.MenuMan.MenuText,
			  Game.GameCamera.GetCameraName(),
			   currPos,				new Color((byte)129, (byte)140, (byte)94)
		);
	}

	
	currPos.Y += 40;
	item = Items[count++];
	if (item.IsSelected)
	{
		Game.MenuMan.FontSpriteBatch.DrawString(
			Game.MenuMan.MenuText,
			  Game.GameSettings.HalfLength.ToString(),
			   currPos,				new Color((byte)81, (byte)78, (byte)50)
		);
	}
	else
	{
		Game.MenuMan.FontSpriteBatch.DrawString(
			Game.MenuMan.MenuText,
			  Game.GameSettings.HalfLength.ToString(),
			   currPos,				new Color((byte)129, (byte)140, (byte)94)
		);
	}
	

	// RenderPrompts is passed the open batch, so it must run before End.
	RenderPrompts(8320,false,Game.MenuMan.FontSpriteBatch,0);
			
	Game.MenuMan.FontSpriteBatch.End();
}


//-------------
public void RantScreenRender(bool ignored)
{
// Draws the base menu, then a blinking "Press Start To Continue" at 26.4% of the render width and
// y 865.
DefaultRender(false);
	Vector2 currpos = new Vector2();
	currpos.X  = GetRenderWidth() * 0.264f; 
	currpos.Y = 865;
	
	// val is -4·sin(timer·0.0015), capped at 1, and the prompt is drawn only while val > 0, with
	// alpha 255·val. So it shows for half of each cycle of about 4189 timer units and fades only
	// while the sine is between 0 and -0.25.
	float val = (-((float)Math.Sin(Game.MenuMan.mScreenTimer * 0.0015f) )) * 4;
	if (val > 1) val = 1;
	
	if (val > 0)
	{	
		Game.MenuMan.FontSpriteBatch.Begin();
		  Game.MenuMan.FontSpriteBatch.DrawString(Game.MenuMan.MenuText,
		  "Press Start To Continue",
		   currpos,			new Color((byte)30, (byte)7, (byte)5, (byte)(255 * val))
		);
		Game.MenuMan.FontSpriteBatch.End();
	}
}

/// <summary>
/// Runs the shared DefaultUpdate first; then pressing Start calls SelectedFunction on Items[0], so
/// this screen needs at least one item.
/// </summary>
public void RantScreenUpdate()
{
	DefaultUpdate();
	
	if (Game.MenuMan.StartPressed())
	{
		Items[0].SelectedFunction();
	}
}
//-------------

public void OptionsMenuUpdate()
{
	// The options page adds no input handling of its own beyond the shared update.
	DefaultUpdate();
}
//-------------

}
}
