/*
 * Keeps a running total of game time in seconds and lets each caller object measure the time
 * elapsed since its own last query. Each object key stores the total seen at its last GetInterval
 * or Reset. Update advances the total each frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ElsaNex.Core;

namespace ElsaNex.XNA
{
    public sealed class Timer : ITimer, IReset
    {
        public Double TimePassed
        {
            get
            {
                return TimePassedProperty;
            }

            set
            {
                TimePassedProperty = value;
            }
        }

        private readonly Dictionary<Object, Double> ObjectList = new Dictionary<Object, Double>();
        private Double TimePassedProperty = 0.0;

        public Timer()
        {
            Reset();
        }

        public Double GetInterval(Object Item)
        {
            if (ObjectList.ContainsKey(Item) == false)
            {
                // A new item is registered at the current time, so its first interval is 0.
                ObjectList.Add(Item, TimePassed);
            }

            // With a stored mark of 1.5 and a total of 2.0, this returns 0.5 and moves the mark to
            // 2.0.
            var Interval = TimePassed - ObjectList[Item];
            ObjectList[Item] = TimePassed;
            return Interval;
        }

        public void Reset()
        {
            ObjectList.Clear();
            TimePassed = 0.0;
        }

        public void Reset(Object Item)
        {
            if (ObjectList.ContainsKey(Item) == false)
            {
                ObjectList.Add(Item, TimePassed);
            }

            ObjectList[Item] = TimePassed;
        }

        public void Update(GameTime GameTime)
        {
            // A TimeSpan tick is 100 ns, so 10,000,000 ticks make a second; 166,667 ticks add
            // about 0.0167 s.
            TimePassed += GameTime.ElapsedGameTime.Ticks / 10000000.0;
        }
    }
}
