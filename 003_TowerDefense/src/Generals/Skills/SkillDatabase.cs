/*
 * Keeps one prototype of each general skill under a name and hands out clones on request. The
 * constructor fills the dictionary once. GetSkill then scans the stored prototypes for the one
 * whose runtime type is exactly T.
 */
using System;
using System.Collections.Generic;
using NothingEngine;
using Microsoft.Xna.Framework;

namespace Tower_Defense.Generals.Skills
{
    public class SkillDatabase
    {
        private Dictionary<string, Skill> skills;

        public SkillDatabase()
        {
            skills = new Dictionary<string, Skill>();

            skills.Add("Diplomacy", new DiplomacySkill());
            skills.Add("Discipline", new DisciplineSkill());
            skills.Add("Duty", new DutySkill());
            skills.Add("Barter", new BarterSkill());
            skills.Add("Leadership", new LeadershipSkill());
            skills.Add("Accuracy", new AccuracySkill());
            skills.Add("Knowledge", new KnowledgeSkill());
            skills.Add("Lore", new LoreSkill());
            skills.Add("Focus", new FocusSkill());
        }
        /// <summary>
        /// Only an exact type match counts, so a subclass of T is not returned. The caller gets the
        /// result of Clone, not the stored instance. If no skill has type T, this throws.
        /// </summary>
        public T GetSkill<T>()
        {
            foreach(object o in skills.Values)
            {
                if(o.GetType() == typeof(T))
                {

                    return (T)(object)((Skill)o).Clone();
                }
            }
            throw new Exception("Skill Not In Database");
        }
    }
}
