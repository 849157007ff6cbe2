/*
 * A "Special Ability" unlockable costing 300 that fires three spell unlockables at once and
 * manages its own cooldown. Execute and ResetCooldown pass through to the sleep, arctic blast and
 * thunder strike children. Update advances the children, then blocks use while a sleep or
 * stop-time timer object is in the current scene. It also blocks use while its own sleep timer is
 * there, and it runs the cooldown, which starts when the ability becomes usable again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Scenes;

namespace Tower_Defense.Unlockables
{
	public class WizardsGuildUnlockable : Unlockable
	{
		//Constants
		const string assetLocation = "Unlockables\\Wizards Guild";
		const int BaseCost = 300;

		//Unlockables
		SleepUnlockable sleep;
		ArticBlastUnlockable articBlast;
		AncientThunderStrikeUnlockable ancientThunderStrike;

		//IDs
		string[] sleepIDS = new string[] { "SleepTimer", "StopTimeTimer" };

		#region Constructors
		public WizardsGuildUnlockable()
			: base(
			    "WizardsGuildUnlockable",
				"Wizards Guild",
				"Wizards unleash a choatic combo of spells",
				BaseCost,
				Component.Game.Content.Load<Texture2D>(assetLocation),
				"Special Ability"
				)
		{
			sleep = new SleepUnlockable(true);
			articBlast = new ArticBlastUnlockable();
			ancientThunderStrike = new AncientThunderStrikeUnlockable();
		}
		#endregion

		public override void Execute()
		{
			sleep.WizardsGuildExecute();
			articBlast.WizardsGuildExecute();
			ancientThunderStrike.WizardsGuildExecute();
		}

		public override void ResetCooldown()
		{
			sleep.ResetCooldown();
			articBlast.ResetCooldown();
			ancientThunderStrike.ResetCooldown();

			base.ResetCooldown();
		}

		public override void Update(GameTime gameTime)
		{
			sleep.Update(gameTime);
			articBlast.Update(gameTime);
			ancientThunderStrike.Update(gameTime);

			// While a sleep or stop-time timer is present, the ability is marked unusable. Its
			// overlay covers the full icon height, and the cooldown is not advanced.
			if((Component.GetService<SceneManager>().CurrentScene).ContainsObject(sleepIDS))
			{
				disabledSourceRect = icon.SourceRectangle;
				disabledSourceRect.Height = icon.SourceRectangle.Height;
				disabledDestinationRect = icon.DestinationRect;
				disabledDestinationRect.Height = icon.DestinationRect.Height;

				executable = false;
				return;
			}

			executable = !(Component.GetService<SceneManager>().CurrentScene).ContainsObject("WizardsGuildSleepTimer");

			// The cooldown restarts from 0 on the update where the ability changes from blocked to
			// usable.
			if(!wasExecutable && executable)
			{
				currentCooldown = 0;
			}

			// A cooldown of -1 means finished. Otherwise elapsed milliseconds are added until
			// cooldownTime is reached.
			if(currentCooldown != -1)
			{
				currentCooldown += gameTime.ElapsedGameTime.TotalMilliseconds;
				if(currentCooldown >= cooldownTime)
				{
					currentCooldown = -1;
				}
			}

			if(!Executable)
			{
				disabledSourceRect = icon.SourceRectangle;
				// The overlay shrinks as the cooldown runs. If cooldownTime were 1000 ms and 250
				// ms had passed, it would cover 75% of the icon height.
				disabledSourceRect.Height = (int)(icon.SourceRectangle.Height * (1 - (currentCooldown / cooldownTime)));
				disabledDestinationRect = icon.DestinationRect;
				disabledDestinationRect.Height = (int)(icon.DestinationRect.Height * (1 - (currentCooldown / cooldownTime)));
			}

			// Remembered so the next Update can spot the change from blocked to usable.
			wasExecutable = executable;
		}
	}
}
