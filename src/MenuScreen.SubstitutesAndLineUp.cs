/*
 * Draws and drives two squad menus: the in-match substitution screen, which edits a live Team's
 * pitch and bench lists, and the line-up screen, which draws a TeamDef's player list with its
 * first eleven entries as starters. Both renderers share one layout and one selection model. A
 * single row index runs down the on-pitch rows and then on into the bench, and the bench scrolls
 * in a window of five rows; MenuMan.PlayerSelectIndex is the cursor and
 * MenuMan.PlayerToBeSubbedIndex is a pending first pick, with -1 meaning none. SubstituteUpdate
 * reads pad and keyboard edges each frame, moves the cursor through NextPlayer, and turns a pair
 * of picks into a substitution call, a pitch swap or a bench reorder. In a network game,
 * substitutions, pitch swaps and formation changes go through GameNet calls instead of, or as well
 * as, local list edits.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;


namespace Fitba
{
    public partial class MenuScreen
    {
        /// <summary>
        /// Draws the substitution screen for the team that the menu controller owns; the bool
        /// argument is not read. Everything except the prompts is drawn inside one FontSpriteBatch
        /// Begin/End pair, and the batch is ended before RenderPrompts is called.
        /// </summary>
        public void SubstituteRender( bool ignored )
        {
            DefaultRender( false );

            // HomeController false means the away side is being edited. SubstituteUpdate repeats
            // the same choice, so drawing and input act on the same team.
            Team t = Game.GameMan.HomeTeam;
            if ( false == Game.MenuMan.HomeController )
            {
                t = Game.GameMan.AwayTeam;
            }

            // TextColor marks the highlighted rows and TextColor2 the normal ones. TextColor3 has
            // the same value as TextColor2 and is used for the remaining-subs line and for bench
            // players already subbed.
            Color TextColor = new Color( 81, 78, 50 );
            Color TextColor2 = new Color( 129, 140, 94 );
            Color TextColor3 = new Color( 129, 140, 94 );


            // The formation names form a column 300 px right of centre, starting at y 200. The
            // player names later reuse this vector for a column 300 px left of centre at the same
            // height.
            Vector2 Position = new Vector2( GetRenderWidth()/2.0f + 300,200);
         
            Vector2 vOrigin = new Vector2( 0, 0 );

            Game.MenuMan.FontSpriteBatch.Begin();

            // Pending requests count against the limit of three, the same cap that
            // SubstituteUpdate checks before accepting a pick. With one sub made and one asked
            // for, Remain is 3 - 1 - 1 = 1.
            int Remain = 3 - t.NumSubstitutesAskedFor - t.NumSubstitutesMade;
            string SubRemain = "Subs Remaining " + Remain.ToString();
            Vector2 SubLength = Game.MenuMan.DirtyEgo.MeasureString(SubRemain);
            // The line is centred horizontally by subtracting half its measured width from the
            // screen centre.
            Vector2 SubPosition = new Vector2( GetRenderWidth()*0.5f - SubLength.X*0.5f, 170);

            if(Remain!=0)
                Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, SubRemain, SubPosition, TextColor3, 0,
                                            vOrigin, 1, SpriteEffects.None, 0 );
            else
            {
                // When no subs remain, the text is drawn 1.2 times larger, and it is shifted up
                // and left by 20% of its size so the bottom-right corner stays put. For example, a
                // 200 px line at X 400 ends at 600; it moves to 360 and is 240 wide, so it still
                // ends at 600.
                SubPosition.X-=( SubLength.X * 0.2f);
                SubPosition.Y-=( SubLength.Y * 0.2f);
   
                Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, SubRemain, SubPosition, TextColor, 0,
                                            vOrigin, 1.2f, SpriteEffects.None, 0 );
            
            }

   
            // The team's current formation is found by reference equality against the TacticsMan
            // list and drawn larger in the highlight colour.
            foreach ( Formation f in Game.GameMan.TacticsMan.mFormations )
            {

                if ( f == t.mFormation )
                {
                    // Larger text is raised by a tenth of a line and the position is put back
                    // afterwards, so the enlarged entry sits a little higher without moving the
                    // rows below it.
                    Position.Y-=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, f.mName, Position, TextColor, 0,
                                               vOrigin, 1.3f, SpriteEffects.None, 0 );
                    Position.Y+=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, f.mName, Position, TextColor2, 0,
                                               vOrigin, 1.2f, SpriteEffects.None, 0 );
                }
                Position.Y += Game.MenuMan.DirtyEgo.LineSpacing*1.2f;
            }

            Position.X = GetRenderWidth()/2.0f - 300;
            Position.Y = 200; 

            
            // Draw names of all players/bench guys
            int i = 0;
            // This is the player under the cursor, used for the detail panel. It stays null when
            // the cursor index matches none of the rows drawn.
            Player WannaBeSubPlayer = null;

           
            // first, all on the pitch
            foreach ( Player p in t.mPlayers )
            {
                // mPlayersToTakeOff and mPlayersToComeOn are parallel lists paired by index. A
                // pitch slot with a pending substitution shows the incoming bench player instead
                // of the one leaving, and if a player appears twice, the last pair found wins.
                Player Player = p;

                // Check for Player to Sub
                for ( int PlayerToSubOff = 0; PlayerToSubOff < t.mPlayersToTakeOff.Count; PlayerToSubOff++ )
                {
                    if ( t.mPlayersToTakeOff[PlayerToSubOff] == p )
                    {
                        Player = t.mPlayersToComeOn[PlayerToSubOff];
                    }
                }

                // The cursor picks the player as displayed, so for a pending substitution the
                // detail panel shows the incoming player.
                if ( i == Game.MenuMan.PlayerSelectIndex )
                {
                    WannaBeSubPlayer = Player;
                }


                // Both the cursor row and the row chosen by the first A press are highlighted, so
                // both picks of a pair stay visible.
                if ( i == Game.MenuMan.PlayerSelectIndex || i == Game.MenuMan.PlayerToBeSubbedIndex )
                {
                    Position.Y-=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, Player.Info.mName ), Position, TextColor, 0,
                                               vOrigin, 1.2f, SpriteEffects.None, 0 );
                    Position.Y+=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;

                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, Player.Info.mName ), Position, TextColor2, 0,
                                               vOrigin, 1, SpriteEffects.None, 0 );

                }

                if(Player.mOnAYellow == true)
                {

                    // The card icon sits to the left of the name and is sized from the line
                    // spacing. With a spacing of 30 it is drawn at X - 21, 15 px wide and 24 px
                    // tall.
                    Rectangle Crect = new Rectangle((int)Position.X-(int)(Game.MenuMan.DirtyEgo.LineSpacing*0.7f),(int)Position.Y, (int)(Game.MenuMan.DirtyEgo.LineSpacing*0.5f), (int)(Game.MenuMan.DirtyEgo.LineSpacing*0.8f));
                    Game.MenuMan.FontSpriteBatch.Draw(  Game.OSDRend.CardTex,
                                                            Crect,
                                                            Color.Yellow );
                
                }

                Position.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                i++;
            }

            // A half-line gap separates the bench from the pitch rows.
            Position.Y += Game.MenuMan.DirtyEgo.LineSpacing * 0.5f;

            // and the bench
            int BenchNum = t.mBench.Count;
            // ScrollyNum is how far the cursor sits into the bench, and starty is how many bench
            // rows scroll off the top so the cursor stays in the five-row window. With 11 on the
            // pitch and the cursor at 17, ScrollyNum is 6 and starty is 2, so bench rows 13 to 17
            // are shown with the cursor on the last one. A cursor still on the pitch gives a
            // negative ScrollyNum and no scrolling.
            int ScrollyNum = Game.MenuMan.PlayerSelectIndex - i;

            int starty = 0;
            if(ScrollyNum >=5)
                starty = ScrollyNum-5+1;

            int k = 0;
            int MaxDisp = 5;


            

            // The scrollbar is drawn only when the bench holds more than five players.
            if(BenchNum>MaxDisp)
            {
                Color ScrollBGColor = new Color(181,178,150,150);

                //Background
                Rectangle r = new Rectangle();
                r.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                r.Height = Game.MenuMan.DirtyEgo.LineSpacing * MaxDisp;
                r.X = (int)(Position.X - 40);
                r.Y = (int)(Position.Y);

                Game.MenuMan.FontSpriteBatch.Draw(  Game.MenuMan.ScrollBar,
                                                        r,
                                                        ScrollBGColor );
 
                //Slider
                r.Width = (int)(r.Width*0.8f);
                // The slider height is the visible share of the bench and its offset is the share
                // scrolled past. With a spacing of 30 and 7 bench players, the track is 150 px
                // tall, the slider is 150 * 5 / 7 = 107 px, and at starty 2 it drops by 2 / 7 *
                // 150 = 42 px. X is moved in by an eighth of the already narrowed width.
                r.Height = (int)((float)(r.Height) * MaxDisp/(float)(BenchNum));
                r.X = r.X + r.Width/8;
                float percentage = (float)starty/(float)(BenchNum);
                r.Y += (int)((percentage)*Game.MenuMan.DirtyEgo.LineSpacing * MaxDisp);
                Game.MenuMan.FontSpriteBatch.Draw(  Game.MenuMan.ScrollBar,
                                                        r,
                                                        Color.Wheat );
            }

            foreach ( Player p in t.mBench )
            {

                // Skipped rows still advance i, so bench row b keeps the combined index
                // mPlayers.Count + b that PlayerSelectIndex and PlayerToBeSubbedIndex use.
                if ( starty > 0  )
                {
                    starty--;
                    i++;
                    continue;
                }

                // At most MaxDisp bench rows are drawn after the skipped ones.
                if ( k >= MaxDisp)
                    break;

                k++;


                Player Player = p;

                // Check if we should show the player who's being subbed
                for ( int PlayerToSubOn = 0; PlayerToSubOn < t.mPlayersToComeOn.Count; PlayerToSubOn++ )
                {
                    // This is the reverse of the pitch mapping: a bench player called on is shown
                    // as the player due to come off in his place.
                    if ( t.mPlayersToComeOn[PlayerToSubOn] == p )
                    {
                        Player = t.mPlayersToTakeOff[PlayerToSubOn];
                    }
                }

                if ( i == Game.MenuMan.PlayerSelectIndex )
                {
                    WannaBeSubPlayer = Player;
                }

                // Bench players flagged mHasBeenSubbed are always drawn plain in TextColor3, even
                // under the cursor. They can still become WannaBeSubPlayer.
                if ( Player.mHasBeenSubbed )
                {
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, Player.Info.mName ), Position, TextColor3, 0,
                                               vOrigin, 1, SpriteEffects.None, 0 );
                }
                else if ( i == Game.MenuMan.PlayerSelectIndex || i == Game.MenuMan.PlayerToBeSubbedIndex ) // unless its time to bring em off
                {
                    Position.Y-=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, Player.Info.mName ), Position, TextColor, 0,
                                               vOrigin, 1.2f, SpriteEffects.None, 0 );
                    Position.Y+=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, Player.Info.mName ), Position, TextColor2, 0,
                                               vOrigin, 1, SpriteEffects.None, 0 );


                }

                Position.Y += Game.MenuMan.DirtyEgo.LineSpacing;
 
                i++;
            }

                // The pitch diagram sits 250 px right of the player column's X, which puts it at
                // screen centre minus 50.
                Vector2 DisplayPos = new Vector2( Position.X + 250, 200);
                RenderPitchDisplay( t, DisplayPos, Game.MenuMan.PlayerSelectIndex, Game.MenuMan.PlayerToBeSubbedIndex );


                if ( WannaBeSubPlayer != null )
                {
                    // The detail panel starts 425 px below the top of the pitch diagram. It shows
                    // the squad number and name, the role name indexed by mRole into
                    // Formation.RoleNames, and the star rating.
                    DisplayPos.Y += 425;
                    string name = WannaBeSubPlayer.Info.mSquadNo + " " + WannaBeSubPlayer.Info.mName;
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, name ), DisplayPos, TextColor, 0,
                                               vOrigin, 1.2f, SpriteEffects.None, 0 );
                    DisplayPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 1.2f;

                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Formation.RoleNames[ (int)WannaBeSubPlayer.Info.mRole ], DisplayPos, TextColor2, 0,
                                               vOrigin, 1, SpriteEffects.None, 0 );

                    DisplayPos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                    RenderStars( DisplayPos, WannaBeSubPlayer.Info.mStarRating, 20 );
                }

                Game.MenuMan.FontSpriteBatch.End();
                // The network prompt set leaves out eCancelChanges, in line with SubstituteUpdate,
                // where the Y cancel acts only offline.
                if ( false == Game.GameMan.NetworkGame ) 
                    RenderPrompts( (int)( ePromptFlags.eSelectFlags | ePromptFlags.eRenderBack | ePromptFlags.eCancelChanges | ePromptFlags.eChangeFormation | ePromptFlags.eReturn ), true, Game.MenuMan.FontSpriteBatch, 0 );
                else
                RenderPrompts( (int)( ePromptFlags.eSelectFlags | ePromptFlags.eRenderBack | ePromptFlags.eChangeFormation | ePromptFlags.eReturn ), true, Game.MenuMan.FontSpriteBatch, 0 );
            
        }

        /// <summary>
        /// Handles input for the substitution screen. Nothing is read while the Guide overlay is
        /// visible; otherwise DefaultUpdate runs first and then every pad state is checked in turn.
        /// </summary>
        public void SubstituteUpdate()
        {
            if ( Guide.IsVisible == true ) return;
            DefaultUpdate();
            for ( int index = 0; index < Game.CurrentPadState.Length; ++index )
            {
                Team t = Game.GameMan.HomeTeam;
                if ( false == Game.MenuMan.HomeController )
                {
                    t = Game.GameMan.AwayTeam;
                }


                // Change selcted Player
                if ( ( Game.CurrentPadState[index].DPad.Down == ButtonState.Pressed &&
                        Game.LastPadState[index].DPad.Down != ButtonState.Pressed ) ||
                        ( Game.CurrentPadState[index].ThumbSticks.Left.Y < -0.5f && Game.LastPadState[index].ThumbSticks.Left.Y > -0.5f ) )
                {
                    // A move fires on the press edge of the D-pad, or when the left stick goes
                    // from above -0.5 last frame to below it now. Holding either one moves the
                    // cursor only once.
                    NextPlayer( 1 , t);
                    // A fresh MenuChange cue is fetched and played for each accepted input.
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue( "MenuChange" );
                    Game.MenuMan.MenuSoundCue.Play();
                }

                if ( ( Game.CurrentPadState[index].DPad.Up == ButtonState.Pressed && Game.LastPadState[index].DPad.Up != ButtonState.Pressed ) ||
                    ( Game.CurrentPadState[index].ThumbSticks.Left.Y > 0.5f && Game.LastPadState[index].ThumbSticks.Left.Y < 0.5f ) )
                {
                    NextPlayer( -1, t );
                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue( "MenuChange" );
                    Game.MenuMan.MenuSoundCue.Play();
                }


                // Cancel pending subs and restore the formation
                if ( Game.CurrentPadState[index].Buttons.Y == ButtonState.Pressed && Game.LastPadState[index].Buttons.Y != ButtonState.Pressed || ( index == 0 && Game.CurrentKeyboardState.IsKeyDown( Keys.Y ) && !Game.LastKeyboardState.IsKeyDown( Keys.Y ) ) )
                {
                    // The pad Y button is checked for every pad, but the keyboard Y only when
                    // index is 0, so one key press is not handled once per connected pad. The
                    // cancel clears pending subs first, then restores the formation saved in
                    // PreSubForm, then calls FormationChanged.
                    if ( false == Game.GameMan.NetworkGame )
                    {
                        Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue( "MenuChange" );
                        Game.MenuMan.MenuSoundCue.Play();
                        t.CancelPendingSubs();
                        t.mFormation = Game.MenuMan.PreSubForm;
                        t.FormationChanged();
                    }

                }

                // Show Next tactic
                if ( Game.CurrentPadState[index].Buttons.X == ButtonState.Pressed && Game.LastPadState[index].Buttons.X != ButtonState.Pressed || ( index == 0 && Game.CurrentKeyboardState.IsKeyDown( Keys.X ) && !Game.LastKeyboardState.IsKeyDown( Keys.X ) ) )
                {
                    // NextFormation runs in every mode; in a network game the team's line-up is
                    // also sent through GameNet afterwards.
                    NextFormation( 1 );


                    Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue( "MenuChange" );
                    Game.MenuMan.MenuSoundCue.Play();
                    if(Game.GameMan.NetworkGame)
                    {
                        Game.GameMan.GameNet.SendLineUpInfo(t.mHome);
                    }
                }


                // Pick players to swap or substitute
                if ( Game.CurrentPadState[index].Buttons.A == ButtonState.Pressed && Game.LastPadState[index].Buttons.A != ButtonState.Pressed || ( index == 0 && Game.CurrentKeyboardState.IsKeyDown( Keys.Enter ) && !Game.LastKeyboardState.IsKeyDown( Keys.Enter ) )  )
                {
                    // Check Count
                    if( t.NumSubstitutesMade+t.NumSubstitutesAskedFor >= 3 )
                    {
                        // Disallow
                        continue;
                    }

                    // The limit check just above ends this pad's iteration once made plus
                    // requested subs reach three. That blocks not only substitutions but also the
                    // first pick and both kinds of swap. The first A press stores the cursor row;
                    // the second resolves the pair, where indices below mPlayers.Count are pitch
                    // rows and the rest are bench rows offset by that count.
                    if ( Game.MenuMan.PlayerToBeSubbedIndex == -1 )
                    {
                        Game.MenuMan.PlayerToBeSubbedIndex = Game.MenuMan.PlayerSelectIndex;
                    }
                    else
                    {
                        // Pitch player picked first, then a bench guy
                        if ( Game.MenuMan.PlayerToBeSubbedIndex < t.mPlayers.Count && Game.MenuMan.PlayerSelectIndex >= t.mPlayers.Count )
                        {
                            // In the pitch-then-bench case, a bench player already flagged
                            // mHasBeenSubbed is ignored, and the pick is cleared either way.
                            // SendCallForSubInfo takes the pitch player first, while
                            // CallForSubstitute takes the bench player first.
                            if ( !t.mBench[ Game.MenuMan.PlayerSelectIndex - t.mPlayers.Count ].mHasBeenSubbed )
                            {
                                if(Game.GameMan.NetworkGame)
                                {
                                    Game.GameMan.GameNet.SendCallForSubInfo(t.mHome,
                                        t.mPlayers[ Game.MenuMan.PlayerToBeSubbedIndex ],
                                        t.mBench[ Game.MenuMan.PlayerSelectIndex - t.mPlayers.Count ]);
                                }
                                else
                                {
                                    t.CallForSubstitute(  t.mBench[ Game.MenuMan.PlayerSelectIndex - t.mPlayers.Count ],
                                        t.mPlayers[ Game.MenuMan.PlayerToBeSubbedIndex ] );
                                }
                            }
                            Game.MenuMan.PlayerToBeSubbedIndex = -1;

                        }
                        else if ( Game.MenuMan.PlayerToBeSubbedIndex < t.mPlayers.Count && Game.MenuMan.PlayerSelectIndex < t.mPlayers.Count )
                        {
                            // Both on pitch trade them
                            if ( Game.MenuMan.PlayerToBeSubbedIndex == Game.MenuMan.PlayerSelectIndex )
                            {
                                // Picked guy twice
                                Game.MenuMan.PlayerToBeSubbedIndex = -1;

                            }
                            else
                            {
                                // Picking the same pitch row twice just clears the pick. Two
                                // different rows swap places, either through SendTeamShuffleInfo
                                // in a network game or directly in mPlayers offline.
                                Player playerA = t.mPlayers[ Game.MenuMan.PlayerToBeSubbedIndex ];
                                Player playerB = t.mPlayers[ Game.MenuMan.PlayerSelectIndex ];

                                if ( Game.GameMan.NetworkGame )
                                {
                                    Game.GameMan.GameNet.SendTeamShuffleInfo( playerA.mHome, playerA, playerB );
                                }
                                else
                                {
                                    t.mPlayers.Remove( playerA );
                                    t.mPlayers.Remove( playerB );

                                    // Both players are removed and then reinserted, lower index
                                    // first, so the first insert restores the positions below the
                                    // second slot. For rows 2 and 5, removing both and inserting B
                                    // at 2 and then A at 5 leaves A at 5 and B at 2. Inserting at
                                    // 5 first would put the second player one slot off.
                                    if ( Game.MenuMan.PlayerToBeSubbedIndex <= Game.MenuMan.PlayerSelectIndex )
                                    {
                                        t.mPlayers.Insert( Game.MenuMan.PlayerToBeSubbedIndex, playerB );
                                        t.mPlayers.Insert( Game.MenuMan.PlayerSelectIndex, playerA );
                                    }
                                    else
                                    {
                                        t.mPlayers.Insert( Game.MenuMan.PlayerSelectIndex, playerA );
                                        t.mPlayers.Insert( Game.MenuMan.PlayerToBeSubbedIndex, playerB );
                                    }

                                    // FormationChanged is called after the reorder because a
                                    // player's slot in mPlayers decides his place in the
                                    // formation.
                                    t.FormationChanged();
                                }
                                Game.MenuMan.PlayerToBeSubbedIndex = -1;
                            }


                        }
                        else if ( Game.MenuMan.PlayerToBeSubbedIndex >= t.mPlayers.Count && Game.MenuMan.PlayerSelectIndex < t.mPlayers.Count )
                        {
                            // Bring a bench guy on
                            if ( false == t.mBench[ Game.MenuMan.PlayerToBeSubbedIndex - t.mPlayers.Count ].mHasBeenSubbed )
                            {
                                // In the bench-then-pitch case the roles are mirrored: the first
                                // pick is the bench player, and the same mHasBeenSubbed check
                                // applies before the substitution is requested.
                                if ( Game.GameMan.NetworkGame )
                                {
                                    Game.GameMan.GameNet.SendCallForSubInfo( t.mHome,
                                        t.mPlayers[ Game.MenuMan.PlayerSelectIndex ],
                                        t.mBench[ Game.MenuMan.PlayerToBeSubbedIndex - t.mPlayers.Count ] );
                                }
                                else
                                {
                                    t.CallForSubstitute( t.mBench[ Game.MenuMan.PlayerToBeSubbedIndex - t.mPlayers.Count ],
                                       t.mPlayers[ Game.MenuMan.PlayerSelectIndex ] );
                                }
                            }
                            Game.MenuMan.PlayerToBeSubbedIndex = -1;
                        }
                        else if ( Game.MenuMan.PlayerToBeSubbedIndex >= t.mPlayers.Count && Game.MenuMan.PlayerSelectIndex >= t.mPlayers.Count )
                        {
                            // Swap bench positions
                            Player playerA =  t.mBench[Game.MenuMan.PlayerToBeSubbedIndex - t.mPlayers.Count];
                            // In the bench-to-bench case, two bench entries swap using the same
                            // lower-index-first reinsertion. In a network game the lists are left
                            // unchanged here, but FormationChanged still runs and the pick is
                            // still cleared.
                            Player playerB = t.mBench[ Game.MenuMan.PlayerSelectIndex - t.mPlayers.Count ];
                            
                            if ( false == Game.GameMan.NetworkGame )
                            {
                                t.mBench.Remove( playerA );
                                t.mBench.Remove( playerB );

                                if ( Game.MenuMan.PlayerToBeSubbedIndex <= Game.MenuMan.PlayerSelectIndex )
                                {
                                    t.mBench.Insert( Game.MenuMan.PlayerToBeSubbedIndex - t.mPlayers.Count, playerB );
                                    t.mBench.Insert( Game.MenuMan.PlayerSelectIndex - t.mPlayers.Count, playerA );
                                }
                                else
                                {
                                    t.mBench.Insert( Game.MenuMan.PlayerSelectIndex - t.mPlayers.Count, playerA );
                                    t.mBench.Insert( Game.MenuMan.PlayerToBeSubbedIndex - t.mPlayers.Count, playerB );
                                }
                            }
                            t.FormationChanged();
                            Game.MenuMan.PlayerToBeSubbedIndex = -1;
                        }
                    }
                }
            }

            // The keyboard arrows are checked once per frame outside the pad loop, so they move
            // the cursor once no matter how many pads are read.
            if ( Game.CurrentKeyboardState.IsKeyDown( Keys.Down ) && Game.LastKeyboardState.IsKeyUp( Keys.Down ) )
            {
                Team t = Game.GameMan.HomeTeam;
                if ( false == Game.MenuMan.HomeController )
                {
                    t = Game.GameMan.AwayTeam;
                }
                NextPlayer( 1 , t);
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue( "MenuChange" );
                Game.MenuMan.MenuSoundCue.Play();
            }

            if ( Game.CurrentKeyboardState.IsKeyDown( Keys.Up ) && Game.LastKeyboardState.IsKeyUp( Keys.Up ) )
            {
                Team t = Game.GameMan.HomeTeam;
                if ( false == Game.MenuMan.HomeController )
                {
                    t = Game.GameMan.AwayTeam;
                }

                NextPlayer( -1, t);
                Game.MenuMan.MenuSoundCue = Game.GameSoundBank.GetCue( "MenuChange" );
                Game.MenuMan.MenuSoundCue.Play();
            }
        }

        /// <summary>
        /// Draws the pre-match line-up screen, always from the home team's TeamDef; the bool
        /// argument is not read. Unlike SubstituteRender, the prompts are drawn before the batch is
        /// ended.
        /// </summary>
        public void LineUpRender( bool ignored )
        {
            DefaultRender( false );

            TeamDef teamDef = Game.GameMan.HomeTeam.TeamDefinition;

            Color TextColor = new Color( 81, 78, 50 );
            Color TextColor2 = new Color( 129, 140, 94 );
           

            Vector2 Position = new Vector2( GetRenderWidth()/2.0f+300,200);
         
            Vector2 vOrigin = new Vector2( 0, 0 );

            Game.MenuMan.FontSpriteBatch.Begin();

            foreach ( Formation f in Game.GameMan.TacticsMan.mFormations )
            {

                // The current formation is matched by name against teamDef.FormationName rather
                // than by reference, and it is drawn at 1.4 scale.
                if ( f.mName == teamDef.FormationName )
                {
                    Position.Y -=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, f.mName, Position, TextColor, 0,
                                               vOrigin, 1.4f, SpriteEffects.None, 0 );

                    Position.Y +=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, f.mName, Position, TextColor2, 0,
                                               vOrigin, 1.2f, SpriteEffects.None, 0 );
                }
                Position.Y += Game.MenuMan.DirtyEgo.LineSpacing*1.2f;
            }

            Position.X = GetRenderWidth()/2.0f - 300;
            Position.Y = 200; 

            // Draw names of all players/bench guys
            int i = 0;
            // This holds the entry under the cursor for the detail panel, and it stays null if no
            // drawn row matches.
            sPlayerInfo PlayerInfo = null;

            // The first eleven PlayerInfo entries are the starters; the loop stops after eleven,
            // so i ends at 11, or at the list length if the list is shorter.
            foreach ( sPlayerInfo pi in teamDef.PlayerInfo )
            {
                sPlayerInfo pinfo = pi;

                if ( i == Game.MenuMan.PlayerSelectIndex )
                {
                    PlayerInfo = pi;
                }


                if ( i == Game.MenuMan.PlayerSelectIndex || i == Game.MenuMan.PlayerToBeSubbedIndex )
                {
                    Position.Y -=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, pinfo.mName ), Position, TextColor, 0,
                                               vOrigin, 1.2f, SpriteEffects.None, 0 );
                    Position.Y +=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;

                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, pinfo.mName ), Position, TextColor2, 0,
                                               vOrigin, 1, SpriteEffects.None, 0 );
                }

  

                Position.Y += Game.MenuMan.DirtyEgo.LineSpacing;


                i++;

                if ( i == 11 )
                {
                    break;
                }
            }

            Position.Y += Game.MenuMan.DirtyEgo.LineSpacing * 0.5f;

            // and the bench

            int BenchNum = teamDef.PlayerInfo.Count - 11;
            // With fewer than eleven entries there is no bench, and the count is clamped to zero
            // instead of going negative.
            if ( BenchNum < 0 ) 
                BenchNum = 0;

            // This uses the same five-row window as the substitution screen, measured from the
            // index after the starters.
            int ScrollyNum = Game.MenuMan.PlayerSelectIndex - i;

            int starty = 0;
            if(ScrollyNum >=5)
                starty = ScrollyNum-5+1;

            int k = 0;

            int MaxDisp = 5;
            if(BenchNum>MaxDisp)
            {
                Color ScrollBGColor = new Color(181,178,150,150);

                //Background
                Rectangle r = new Rectangle();
                r.Width = Game.MenuMan.DirtyEgo.LineSpacing;
                r.Height = Game.MenuMan.DirtyEgo.LineSpacing * MaxDisp;
                r.X = (int)(Position.X - 40);
                r.Y = (int)(Position.Y);

                Game.MenuMan.FontSpriteBatch.Draw(  Game.MenuMan.ScrollBar,
                                                        r,
                                                        ScrollBGColor );
 
                //Slider
                r.Width = (int)(r.Width*0.8f);
                r.Height = (int)((float)(r.Height) * MaxDisp/(float)(BenchNum));
                r.X = r.X + r.Width/8;
                float percentage = (float)starty/(float)(BenchNum);
                r.Y += (int)((percentage)*Game.MenuMan.DirtyEgo.LineSpacing * MaxDisp);
                Game.MenuMan.FontSpriteBatch.Draw(  Game.MenuMan.ScrollBar,
                                                        r,
                                                        Color.Wheat );
            }



            // i restarts at 0 and the first eleven entries are skipped, so each bench row keeps
            // its combined index. The scrolled-off rows are then skipped as in SubstituteRender.
            i = 0;
            foreach ( sPlayerInfo pi in teamDef.PlayerInfo )
            {
                if ( i < 11 )
                {
                    i++;
                    continue;
                }

                if ( starty > 0  )
                {
                    starty--;
                    i++;
                    continue;
                }

                if ( k >= MaxDisp)
                    break;

                k++;
                
                sPlayerInfo pinfo = pi;

                if ( i == Game.MenuMan.PlayerSelectIndex )
                {
                    PlayerInfo = pi;
                }

                if ( i == Game.MenuMan.PlayerSelectIndex || i == Game.MenuMan.PlayerToBeSubbedIndex )
                {
                    Position.Y -=Game.MenuMan.DirtyEgo.LineSpacing*0.1f;
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, pinfo.mName ), Position, TextColor, 0,
                                               vOrigin, 1.2f, SpriteEffects.None, 0 );
                    Position.Y += Game.MenuMan.DirtyEgo.LineSpacing*0.1f;

                }
                else
                {
                    Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, pinfo.mName ), Position, TextColor2, 0,
                                               vOrigin, 1, SpriteEffects.None, 0 );


                }

                Position.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                i++;
            }

            Vector2 DisplayPos = new Vector2( Position.X + 250, 200);


            // This overload of RenderPitchDisplay takes the TeamDef instead of a live Team, with
            // the same cursor and pick indices.
            RenderPitchDisplay( teamDef, DisplayPos, Game.MenuMan.PlayerSelectIndex, Game.MenuMan.PlayerToBeSubbedIndex );

            if ( PlayerInfo != null )
            {
                DisplayPos.Y += 425;
                // Here GetSafeString is applied to the whole squad-number-and-name string, not
                // only to the name.
                string name = Game.MenuMan.GetSafeString( Game.MenuMan.DirtyEgo, PlayerInfo.mSquadNo + " " + PlayerInfo.mName );
                Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, name, DisplayPos, TextColor, 0,
                                           vOrigin, 1.2f, SpriteEffects.None, 0 );
                DisplayPos.Y += Game.MenuMan.DirtyEgo.LineSpacing * 1.2f;

                Game.MenuMan.FontSpriteBatch.DrawString( Game.MenuMan.DirtyEgo, Formation.RoleNames[ ( int )PlayerInfo.mRole ], DisplayPos, TextColor2, 0,
                                           vOrigin, 1, SpriteEffects.None, 0 );

                DisplayPos.Y += Game.MenuMan.DirtyEgo.LineSpacing;
                RenderStars( DisplayPos, PlayerInfo.mStarRating, 20 );
            }


            // The prompt set always includes eCancelChanges on this screen, and RenderPrompts
            // receives the batch while it is still open.
            RenderPrompts( (int)( ePromptFlags.eSelectFlags | ePromptFlags.eRenderBack | ePromptFlags.eCancelChanges | ePromptFlags.eChangeFormation | ePromptFlags.eReturn ), false, Game.MenuMan.FontSpriteBatch, 0 );

            Game.MenuMan.FontSpriteBatch.End();

        }
    }
}
