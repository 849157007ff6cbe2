/*
 * Holds one GamePadState snapshot per controller, filled by polling all four player indexes at
 * construction. A PlayerIndex indexer reads and overwrites these snapshots, so a caller can keep
 * one instance for the previous frame and one for the current frame and compare them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace NothingEngine
{
		// This class is here so I can check if the state of the controller has changed
		public class GamePadData
		{
				/// <summary>
				/// The indexer reads positions 0 to 3 as players One to Four, so the list must keep
				/// exactly four entries in that order.
				/// </summary>
				public List<GamePadState> state = new List<GamePadState> ();
			
				public GamePadData()
				{
						state.Add (GamePad.GetState (PlayerIndex.One));
						state.Add (GamePad.GetState (PlayerIndex.Two));
						state.Add (GamePad.GetState (PlayerIndex.Three));
						state.Add (GamePad.GetState (PlayerIndex.Four));
				}

				public GamePadState this [PlayerIndex index]
				{
						get
						{
								switch (index)
								{
								case PlayerIndex.One:
										return state [0];
								case PlayerIndex.Two:
										return state [1];
								case PlayerIndex.Three:
										return state [2];
								case PlayerIndex.Four:
										return state [3];
								}
								// An index outside the four cases gets a fresh default state
								// rather than an exception.
								return new GamePadState ();
						}
						set
						{
								// An unmatched index is ignored, so nothing is stored.
								switch (index)
								{
								case PlayerIndex.One:
										state [0] = value;
										break;
								case PlayerIndex.Two:
										state [1] = value;
										break;
								case PlayerIndex.Three:
										state [2] = value;
										break;
								case PlayerIndex.Four:
										state [3] = value;
										break;
								}
						}
				}
		}
}
