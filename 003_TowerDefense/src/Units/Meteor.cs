/*
 * Implements a stationary unit that attacks on a timer rather than at a tracked target. Each
 * attack drops a meteor sprite from a random point above the screen onto a random grid cell within
 * AttackRadius of the unit, and a Fireball particle effect is spawned along the same two-point
 * path. The number of points in path sequences the cycle: Attack starts a drop only when path is
 * empty, Update moves the meteor and damages monsters on the target cell in the frame it lands,
 * and a burn timer started by the Fireball's event later kills the effect and clears path so the
 * attack timer runs again. Walking, targeting and range-loss hooks are left empty, and item
 * bonuses from the general's slots are applied through property overrides.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NothingEngine;
using NothingEngine.Particles.Objects;
using NothingEngine.Pathing;
using NothingEngine.Objects;
using Tower_Defense.Battles;
using Tower_Defense.Generals;
using Tower_Defense.Objects;
using Tower_Defense.State_Machine;
using NothingEngine.Interfaces;
using Tower_Defense.Unlockables;
using NothingEngine.Managers;
using Point = Microsoft.Xna.Framework.Point;

namespace Tower_Defense.Units
{
  public class Meteor : NjalUnit
  {
    protected NothingEngine.Objects.Sprite2D unitSprite;
    private const string animationCollectionAsset = @"Characters\Spriteman";
    private const string iconAsset = @"Units\Mages\Meteor\Tower";
    private static string projectectilePathID = "projectilepath";
    /// <summary>
    /// Static, so every Meteor instance draws from one shared generator.
    /// </summary>
    private static Random random = new Random();
    

    protected NothingEngine.Objects.Sprite2D meteor;
    protected const string meteorAsset = @"Units\Mages\Meteor\meteor";
    protected const float meteorMinScale = 0.5f;
    protected const float meteorMaxScale = 0.8f;

    List<Monster> targets = new List<Monster>();
    /// <summary>
    /// Empty while idle; during a drop and the burn that follows it holds the start point above the
    /// screen and the centre of the target cell.
    /// </summary>
    Path path = new Path(projectectilePathID);
    private const double meteorHitChance = .50f;
    private Monster projectiletarget;
    private const float fireballSpeed = .5f;
    /// <summary>
    /// -1 means no burn is running; otherwise it counts milliseconds since the Fireball raised its
    /// event.
    /// </summary>
    double currentFireballBurnTime = -1;

    private Fireball fireball;  //particle for the fireball
    private const string MeteorSoundBank = @"Content\meteor.xsb";
    private const string MeteorSoundCue = "meteor";
    /// <summary>
    /// Burn time in milliseconds before the fireball is killed and the path is cleared.
    /// </summary>
    private const double fireballBurnLength = 500d;
    /// <summary>
    /// The only cell IsInAttackRange accepts, chosen anew by each Attack.
    /// </summary>
    private Point targetGridLocation;


    public Meteor(string id, General general, Grid grid)
      : this(id, NothingEngine.Component.Game.Content.Load<AnimationCollection>(animationCollectionAsset), 
      NothingEngine.Component.Game.Content.Load<Texture2D>(iconAsset), general, grid)
    {
    }

    public Meteor(string id, AnimationCollection animation, Texture2D icon, General general, Grid grid)
      : base(id, "Meteor", animation, icon, grid)
    {
      // The animation is paused, and the icon-based unitSprite drawn in Draw stands in for it.
      unitAnimation.Paused = true;
      unitSprite = new NothingEngine.Objects.Sprite2D("MeteorSprite", icon, NothingEngine.ReferencePoint.BottomCenter);
      meteor = new NothingEngine.Objects.Sprite2D("MeteorProjectile", meteorAsset);

        maxAttackRadius = 3;
        maxAttackSpeed = 7;
        maxDamage = 22;
        maxSpeed = 3;
        costMultiplier = 4;

      BaseAttackRadius = 3;
      // At 5 attacks per second, UpdateAttackSpeed gives 1000 / 5 = 200 ms between drops; this
      // delay counts only while no meteor is in flight.
      BaseAttackSpeed = 5;  //Attacks Per Second
      BaseDamageType = new NothingEngine.Objects.DamageType(new string[] { "bash", "incendiary", "shock" }, 18);
      BaseSpeed = 3;
      unlocked = false;
      this.general = general;
    }

    protected override void UpdateAttackSpeed()
    {
        millsPerAttack = 1000f / AttackSpeed;
    }

    protected override void UpdateBaseAttackSpeed()
    {
        millsPerAttack = 1000f / attackSpeed;
    }

    public override Point GridLocation
    {
        get
        {
            return base.GridLocation;
        }
        set
        {
            // Sets the field directly and does not call the base setter; the unit snaps to the
            // cell centre, and scale shrinks with depth, so Z 0 gives scale 1.
            gridLocation = value;
            currentGrid.GetPoint(gridLocation.X, gridLocation.Y, NothingEngine.ReferencePoint.MiddleCenter, ref position);
            unitAnimation.Position = position;
            unitAnimation.UniformScale(1 - (unitAnimation.Position.Z * scaleFactor));
        }
    }

    public override float AttackRadius
    {
        get
        {
            // && binds tighter than ||, so this is true when either slot holds the wand
            // unlockable; radiusModifier is rewritten on every get.
            if (general.Slot1 != null && general.Slot1 == NothingEngine.Component.GetService<StateMachine>().GetUnlockable("WandOfTheUnblinkableEyeUnlockable") || general.Slot2 != null && general.Slot2 == NothingEngine.Component.GetService<StateMachine>().GetUnlockable("WandOfTheUnblinkableEyeUnlockable"))
            {
                radiusModifier = WandRangeBonus;
            }
            else
            {
                radiusModifier = 0;
            }
            return base.AttackRadius + radiusModifier;
        }
    }

    public override int Cost
    {
        get
        {
            if (general.Slot1 != null && general.Slot1 == NothingEngine.Component.GetService<StateMachine>().GetUnlockable("EberonsRobeUnlockable") || general.Slot2 != null && general.Slot2 == NothingEngine.Component.GetService<StateMachine>().GetUnlockable("EberonsRobeUnlockable"))
            {
                // Rounds the reduced cost up: with a base cost of 30 and a reduction of 0.25, 30 -
                // 7.5 = 22.5 becomes 23.
                return (int)Math.Ceiling(base.Cost - (base.Cost * EberonsRobeUnlockable.costReduction));
            }
            else
            {
                return base.Cost;
            }
        }
    }

    protected override void CalculateCost()
    {
      base.CalculateCost();
        // Integer halving rounds down, so 45 becomes 22.
        cost = cost / 2;
    }

    public override int UpgradeCost
    {
        get
        {
            return base.UpgradeCost / 2;
        }
    }

    public override void StartWalking(Path path)
    {
    }
    
    public override int Attack(Monster target)
    {
        // A new drop starts only once the unit is placed and the previous meteor's path has been
        // cleared.
        if (unitPlaced && path.Points.Count == 0)
        {
            // Random x across 0–1279 at y -110, above the top edge.
            Vector3 spot = new Vector3(new Vector2(random.Next(0, 1280), -110), 1);
            meteor.Position = spot;
            // Uniform scale drawn from [0.5, 0.8).
            meteor.Scale = new Vector2((float)(meteorMinScale + (random.NextDouble() * (meteorMaxScale- meteorMinScale))));
            int area = (int)AttackRadius;
            // Each axis is offset by -area..area and clamped to the grid; at X 2 with area 3 the
            // range -1..5 becomes 0..5.
            int x = (int)MathHelper.Clamp(gridLocation.X + random.Next(-area, area + 1), 0, CurrentGrid.GridWidth - 1);
            int y = (int)MathHelper.Clamp(gridLocation.Y + random.Next(-area, area + 1), 0, CurrentGrid.GridHeight - 1);
            targetGridLocation = new Point(x, y);
            Vector3 targetLocation = Vector3.Zero;
            currentGrid.GetPoint(x, y, ReferencePoint.MiddleCenter, ref targetLocation);
            path.Points.Add(spot);
            path.Points.Add(targetLocation);
            if (fireball == null)
            {
                // Created lazily on the first drop and reused for later ones; its event handler is
                // the two-argument Attarget, which starts the burn.
                fireball = new Fireball(id, unitIndex, fireballSpeed, 0.1f, MeteorSoundBank, MeteorSoundCue, true, new EventHandler(Attarget)); 
            }
            fireball.Spawn(path[0], path[1]);
            fireball.SetParticleSize(96);

        }
        // Always returns 0, and the target argument is ignored; Update calls this with null.
        return 0;
    }

    private void Attarget(object sender, EventArgs e)
    {
        currentFireballBurnTime = 0;
    }

    //Return true if the cell has no monster on the tile
    public bool CheckCell(float x, float y, List<Monster> monsters)
    {
      // Returns false at the first monster whose current tile equals (x, y).
      foreach(Monster mon in monsters)
      {
        if(mon.CurrentGridTile.X == x && mon.CurrentGridTile.Y == y)
        {
          return false;
        }
      }
      return true;
    }

    public void Attarget()
    {
        // Damages each monster returned for this unit, applying the Njal skills Focus (as a
        // modifier) and Lore.
        monsterManager.FindAllMonstersInRange(this, ref targets);
        foreach (Monster target in targets)
        {
            target.Damage(DamageType, NothingEngine.Component.GetService<StateMachine>().Player.Njal.Skills["Focus"].GetModifier(), NothingEngine.Component.GetService<StateMachine>().Player.Njal.Skills["Lore"]);
        }
    }

    public override bool IsInAttackRange(Monster monster)
    {
      // Range is a single cell: only monsters on the current target cell count.
      return monster.CurrentGridTile == targetGridLocation;
    }

    public override bool AtBasePosition
    {
      get
      {
        return false;
      }
      set
      {
        base.AtBasePosition = value;
      }
    }

    protected override void UpdateWalkingPosition(GameTime gameTime)
    {
    }

    public override void ChangeTargetOnRangeLost()
    {
    }
    
    public override void Update(GameTime gameTime)
    {

      if(path.Points.Count > 0)
      {
        // landed records whether the meteor was already at the target before this move, so
        // Attarget runs only in the frame it first arrives and not again while the path stays
        // filled during the burn.
        bool landed = meteor.Position == path[1];
        meteor.Position = path.GetLocation(meteor.Position, fireballSpeed, gameTime.ElapsedGameTime.TotalMilliseconds, 1);
        if (fireball != null)
        {
            fireball.Update(gameTime);
        }
        if (meteor.Position == path[1] && !landed)
        {
          //point reached
          Attarget();
        }
      }
      else
      {
        // The attack timer advances only while no meteor is in flight; it was reset to 0 when the
        // last drop began.
        millsSinceLastAttack += gameTime.ElapsedGameTime.TotalMilliseconds;
        if (millsSinceLastAttack >= millsPerAttack)
        {
          millsSinceLastAttack = 0;

            Attack(null);
        }
      }
      if(currentFireballBurnTime != -1)
      {
        currentFireballBurnTime += gameTime.ElapsedGameTime.TotalMilliseconds;
      }
      if(currentFireballBurnTime >= fireballBurnLength)
      {
        currentFireballBurnTime = -1;
        // fireball cannot be null here, because the burn timer starts only from the fireball's own
        // event; clearing path re-enables the attack timer.
        fireball.Kill();
        path.Points.Clear();
      }
      

      base.Update(gameTime);
      unitSprite.Position = unitAnimation.Position;
    }

    public override Monster FindTarget()
    { 
      // No target is tracked, since drops are timer-driven and aimed at random cells.
      return null;
    }

    public override void DrawOver(GameTime gameTime)
    {
      if (fireball != null)
      {
          fireball.Draw(gameTime);
      }
    }

    public override void Draw(GameTime gameTime)
    {

        if (unitSprite != null)
        {
            unitSprite.Draw(gameTime);

        }
        if (path != null)
        {
            meteor.Draw(gameTime);
        }
        // ShadeMask runs after both sprites have been drawn.
        ShadeMask();
    }

    public override void Dispose()
    {
      if(fireball != null)
      {
        fireball.Dispose();
      }
      base.Dispose();
    }

    public override Unit Clone(bool cloneIcon, bool resetAnimation)
    {
      // MemberwiseClone copies references, so the members replaced below stop being shared;
      // fireball, targets and attackSphere still refer to the original's objects.
      var result = (Meteor)MemberwiseClone();
      if (cloneIcon)
      {
          result.unitIcon = this.unitIcon.Clone();
      }
      else
      {
          result.unitIcon = null;
      }
      result.unitAnimation = this.unitAnimation.Clone();
      // Each clone takes the next global unit index, which the Fireball created later in Attack
      // receives.
      result.unitIndex = Unit.nextUnitIndex++;
      result.unitSprite = this.unitSprite.Clone();
      result.meteor = this.meteor.Clone();
        // The clone's meteor starts off-screen until its first drop.
        result.meteor.Position = new Vector3(-100, -100, 0);
      // A fresh path gives the clone its own idle flight state.
      result.path = new Path(projectectilePathID);
      result.attackSphere = this.attackSphere;
      result.attackRangeCells = new List<PositionedPoint>(attackRangeCells);
      return result;
    }
  }
}
