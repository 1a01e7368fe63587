using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using ElsaNex.Core;

namespace ElsaNex.Win32
{
    public sealed class Timer : ITimer, IReset
    {
        // High-precision hardware timer
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out Int64 Count);
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out Int64 Frequency);
        // Timer fields
        private Int64 Count = 0L;
        private static Int64 Frequency = 0L;
        private Int64 LastCount = 0L;
        private Boolean Paused = false;

        public Double TimePassed
        {
            get { return TimePassedProperty; }
            private set { TimePassedProperty = value; }
        }
        /// <summary>
        /// A failure here surfaces as a type initialization error on first use of Timer.
        /// </summary>
        static Timer()
        {
            // If the system does not support the function, the return value is zero.
            if (!QueryPerformanceFrequency(out Frequency))
                throw new Exception("QueryPerformance functions not supported.");
        }

        private readonly Dictionary<Object, Double> ObjectList = new Dictionary<Object, Double>();
        private Double TimePassedProperty = 0.0;

        public Timer() { Reset(); }

        public Double GetInterval(Object Item)
        {
            // Calculate interval of an individual object by object reference

            // Add the object to the dictionary if it is not already in it
            if (!ObjectList.ContainsKey(Item))
                ObjectList.Add(Item, TimePassed);

            // Update the timer
            Update();

            // A newly added item starts at the TimePassed from before Update, so its first
            // interval covers the time since the last update.
            Double Interval = TimePassed - ObjectList[Item];
            ObjectList[Item] = TimePassed;
            return Interval;
        }
        /// <summary>
        /// Until Resume, Update leaves TimePassed unchanged, so intervals read as zero.
        /// </summary>
        public void Pause() { Paused = true; }
        public void Reset()
        {
            // Reset the object list
            ObjectList.Clear();

            // Reset the timer
            TimePassed = 0.0;
            QueryPerformanceCounter(out Count);
            LastCount = Count;
        }
        public void Reset(Object Item)
        {
            // Reset an individual object by object reference

            // Add the object to the dictionary if it is not already in it
            if (!ObjectList.ContainsKey(Item))
                ObjectList.Add(Item, TimePassed);

            // Update the timer
            Update();

            // Reset only this object
            ObjectList[Item] = TimePassed;
        }
        public void Resume()
        {
            Paused = false;
            // Taking a fresh count makes the next Update measure from here, so the paused span
            // never reaches TimePassed.
            QueryPerformanceCounter(out Count);
            LastCount = Count;
        }

        private void Update()
        {
            // Update the timer
            if (!Paused)
            {
                LastCount = Count;
                QueryPerformanceCounter(out Count);
                // Elapsed seconds are counts over counts per second; with a Frequency of
                // 10,000,000, a step of 5,000,000 counts adds 0.5.
                TimePassed += (Count - LastCount) * 1.0 / Frequency;
            }
        }
    }
}
