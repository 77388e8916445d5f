/*
 * Keeps running totals per string key, as Currency or as double. AddResponse adds a value to a
 * key's total, creating the entry on first use, and returns the new total.
 */
using MelleVel.DataTypes;
using System.Collections.Generic;

namespace MelleVel.Achievement.States
{
    public class AchievementGoalsState : Dictionary<string, Currency>
    {
        public Currency AddResponse(string key, Currency value)
        {
            if (ContainsKey(key))
            {
                // The compound assignment stores the sum and yields it, e.g. a total of 5 plus 3
                // returns 8.
                return this[key] += value;
            }
            else
            {
                Add(key, value);
                return value;
            }
        }
    }

    public class AchievementGoalsStateDouble : Dictionary<string, double>
    {
        public double AddResponse(string key, Currency value)
        {
            if (ContainsKey(key))
            {
                // The Currency value is converted to double before it is added.
                return this[key] += value.ToDouble();
            }
            else
            {
                Add(key, value.ToDouble());
                return value.ToDouble();
            }
        }
    }
}
