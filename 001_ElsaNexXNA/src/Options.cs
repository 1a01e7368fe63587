/*
 * Holds settings in memory as strings in a two-level table of section and name, starting with
 * VideoProcessor/FrameSkip set to "0". Each Get overload reads text through Read and overwrites
 * its ref argument only when the text is present and parses, so the caller's incoming value acts
 * as the default. Set overloads go through Write, which stores ToString of the value, creates
 * sections on demand and raises ValueChanged. Nothing is written to disk.
 */
using System;
using System.Collections.Generic;
using ElsaNex.Core;

namespace ElsaNex.XNA
{
    public sealed class Options : IOptions
    {
        public event EventHandler ValueChanged;
        private readonly Dictionary<String, Dictionary<String, String>> ValueList = new Dictionary<String, Dictionary<String, String>>();

        public Options()
        {
            ValueList.Add("VideoProcessor", new Dictionary<String, String>());
            ValueList["VideoProcessor"].Add("FrameSkip", "0");
        }

        public void Get(String Key, String Name, ref String Value)
        {
            var LocalValue = Read(Key, Name);
            // An empty string counts as missing, so a stored "" also leaves Value unchanged.
            if (LocalValue != "")
            {
                Value = Read(Key, Name);
            }
        }

        public void Get(String Key, String Name, ref Int32 Value)
        {
            var Number = 0;

            // FrameSkip's "0" yields 0; a missing entry or text such as "abc" fails TryParse and
            // Value is kept.
            if (Int32.TryParse(Read(Key, Name), out Number) == true)
            {
                Value = Number;
            }
        }

        public void Get(String Key, String Name, ref Double Value)
        {
            var Number = 0.0;

            // Double.TryParse uses the current culture, so the decimal separator depends on it.
            if (Double.TryParse(Read(Key, Name), out Number) == true)
            {
                Value = Number;
            }
        }

        public void Get<T>(String Key, String Name, ref T Value)
        {
            // Enum types have System.Enum as their direct base type; for any other T, Value is
            // left untouched.
            if (typeof(T).BaseType == typeof(Enum))
            {
                Object LocalValue = null;

                try
                {
                    // Case-insensitive; a missing entry reads as "", which Enum.Parse rejects, and
                    // the catch keeps Value.
                    LocalValue = Enum.Parse(typeof(T), Read(Key, Name), true);
                }
                catch
                {
                    return;
                }

                Value = (T)LocalValue;
            }
        }

        private String Read(String Key, String Name)
        {
            // Missing sections or names both read as "".
            if (ValueList.ContainsKey(Key) == true && ValueList[Key].ContainsKey(Name) == true)
            {
                return ValueList[Key][Name];
            }

            return "";
        }

        public void Set(String Key, String Name, String Value)
        {
            Write(Key, Name, Value);
        }

        public void Set(String Key, String Name, Int32 Value)
        {
            Write(Key, Name, Value);
        }

        public void Set<T>(String Key, String Name, T Value)
        {
            // Values of non-enum T are ignored without storing anything or raising the event.
            if (typeof(T).BaseType == typeof(Enum))
            {
                Write(Key, Name, Value);
            }
        }

        private void Write(String Key, String Name, Object Value)
        {
            // Any null argument drops the write and no event is raised.
            if (Key != null && Name != null && Value != null)
            {
                if (ValueList.ContainsKey(Key) == false)
                {
                    // Sections named "root" or "" are never created, so writes into them are
                    // dropped unless such a section already exists.
                    if (Key != "root" && Key != "")
                    {
                        ValueList.Add(Key, new Dictionary<String, String>());
                    }
                    else
                    {
                        return;
                    }
                }

                if (ValueList[Key].ContainsKey(Name) == true)
                {
                    ValueList[Key][Name] = Value.ToString();
                }
                else
                {
                    // An empty Name is not stored, yet ValueChanged below still fires.
                    if (Name != "")
                    {
                        ValueList[Key].Add(Name, Value.ToString());
                    }
                }

                if (ValueChanged != null)
                {
                    ValueChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
