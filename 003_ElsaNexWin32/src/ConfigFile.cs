using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ElsaNex.Core;

namespace ElsaNex.Win32
{
    /// <summary>
    /// A way to easily check a configuration file for its values
    /// </summary>
    public sealed class ConfigFile : IOptions
    {
        #region Private Members
        private readonly string Path = "";
        private readonly bool AutoSave = false;
        private readonly Dictionary<string, Dictionary<string, string>> ValueList =
            new Dictionary<string, Dictionary<string, string>>();
        #endregion
        #region Constructor(s)
        public ConfigFile(string Path)
            : this(Path, false)
        {//Call's the overload
        }
        public ConfigFile(string Path,bool AutoSave)
        {
            string[] Lines = null;
            string Section;
            string Pair;

            this.Path = Path;
            this.AutoSave = AutoSave;
            ValueList.Add("root", new Dictionary<string, string>());
            try
            {
                Lines = File.ReadAllLines(Path);
            }
            catch (FileNotFoundException)
            {
                // When the file does not exist, only the empty root section exists, so Empty
                // reports true and Save later creates the file.
                return;
            }
            catch
            {
                // A file that exists but cannot be read is not overwritten by automatic saves.
                this.AutoSave = false;
                return;
            }
            Section = "root";
            for (int i = 0; i < Lines.Length; i++)
            {
                // Only spaces and tabs are trimmed, so indented headers and keys are still
                // recognised.
                Lines[i] = Lines[i].Trim(' ', '\t');
                if (Lines[i].StartsWith("[") && Lines[i].EndsWith("]"))
                {
                    // A repeated header reuses the existing section, so its keys merge into the
                    // earlier ones.
                    Section = Lines[i].Substring(1, Lines[i].Length - 2);
                    if (!ValueList.ContainsKey(Section))
                    {
                        ValueList.Add(Section, new Dictionary<string, string>());
                    }
                }
                else if (Lines[i].Contains('='))//May have a value pair
                {
                    // The key is not trimmed: "a = b" gives the key "a " and the value " b".
                    Pair = Lines[i].Substring(0, Lines[i].IndexOf('=')); //Holds the key
                    if (Pair != "")
                    {
                        // The value is everything after the first '=', so "a=b=c" stores "b=c"
                        // under "a". A key repeated within one section keeps its last value.
                        ValueList[Section][Pair] = Lines[i].Remove(0, Lines[i].IndexOf('=') + 1);
                    }
                }
            }
        }
        #endregion
        #region Methodss
        public bool Empty
        {
            get
            {
                // The root section always exists, so a count of one means no other section was
                // added.
                return ValueList.Count <= 1 && ValueList["root"].Count == 0;
            }
        }
        #endregion
        #region Get Methods
        public void Get(string Key, string Name, ref string Value)
        {
            string data = Read(Key,Name);
            // A stored empty string counts as absent and leaves Value unchanged.
            if (data != "")
            {
                Value = Read(Key, Name);
            }
        }
        public void Get(string Key, string Name, ref int Value)
        {
            int Data = 0;
            // Value keeps its old contents when the entry is missing or does not parse.
            if (int.TryParse(Read(Key, Name), out Data))
            {
                Value = Data;
            }
        }
        public void Get(string Key, string Name, ref double Value)
        {
            double Data = 0;
            // Parsing follows the current culture's decimal format.
            if (double.TryParse(Read(Key, Name), out Data))
            {
                Value = Data;
            }
        }
        public void Get<T>(string Key, string Name, ref T Value)
        {
            object Data = null;

            //Only allow enums on this method, if you need to add another thing then add another overload.
            if (typeof(T).BaseType != typeof(Enum))
            {
                return;
            }
            try
            {
                //Tries to parse the enum
                Data = Enum.Parse(typeof(T), Read(Key, Name), true);
            }
            catch
            {
                return;
            }
             //Making the following cast now should work perfectly
            Value = (T)Data;
        }
        /// <summary>
        /// Reads a value from the file, returns an empty string if it does not exist
        /// </summary>
        private string Read(string Key, string Name)
        {
            if (ValueList.ContainsKey(Key))
            {
                if (ValueList[Key].ContainsKey(Name))
                {
                    return ValueList[Key][Name];
                }
            }
            return "";
        }
        #endregion
        #region Save Methods
        /// <summary>
        /// Saves the file to disk
        /// </summary>
        public bool Save()
        {
            StreamWriter Stream = null;
            try
            {
                // FileMode.Create truncates the existing file. Only a failure to open returns
                // false.
                Stream = new StreamWriter(File.Open(Path, FileMode.Create, FileAccess.Write));
            }
            catch
            {
                return false;
            }
            try
            {
                foreach (KeyValuePair<string, Dictionary<string, string>> pair in ValueList)
                {
                    if (pair.Value != null)
                    {
                        if (pair.Key != "root")
                        {
                            // Root entries get no header, so on reload they land in root only if
                            // they come before every header.
                            Stream.WriteLine("[" + pair.Key + "]");//Section
                        }
                        foreach (KeyValuePair<string,string> valuepair in pair.Value)
                        {
                            if (valuepair.Value != null)
                            {
                                // A name containing '=' is split at that point when the file is
                                // read back.
                                Stream.WriteLine(valuepair.Key + "=" + valuepair.Value);
                            }
                        }
                        Stream.WriteLine();//Newline between sections
                    }
                }
            }
            finally
            {
                Stream.Close();
            }
            return true;
        }
        #endregion
        #region Set Methods
        public void Set(string Key, string Name, string Value)
        {
            Write(Key, Name, Value);
        }
        public void Set(string Key, string Name, int Value)
        {
            Write(Key, Name, Value);
        }
        public void Set<T>(string Key, string Name, T Value)
        {
            //Only allow enums on this method, if you need to add another thing then add another overload.
            if (typeof(T).BaseType != typeof(Enum))
            {
                return;
            }
            Write(Key, Name, Value);
        }
        /// <summary>
        /// Writes a value from the file, can alter a current value
        /// </summary>
        private void Write(string Key, string Name, object Value)
        {
            if (Key == null || Name == null || Value == null)
            {
                return;
            }
            if (!ValueList.ContainsKey(Key))//Need a new section
            {
                // Blank section names are refused, because they cannot be read back as headers.
                if (Key == "root" || Key == "")//Trying to overwrite the root or adding a blank section
                {
                    return;
                }
                ValueList.Add(Key, new Dictionary<string, string>());
            }
            //The key exists, is there a value?
            if (ValueList[Key].ContainsKey(Name))//The value needs to be overridden
            {
                ValueList[Key][Name] = Value.ToString();
            }
            else//No value by that name so it needs creating, but blank values are not allowed
            {
                // A blank new name is skipped, yet the save and the event below still run.
                if (Name != "")
                {
                    ValueList[Key].Add(Name, Value.ToString());
                }
            }
            // The Save result is ignored, and listeners are told only after any automatic save.
            if (AutoSave)
            {
                Save();
            }
            //Calling the event
            if (ValueChangedHandler != null)
            {
                ValueChangedHandler(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Event triggered when a value is set
        /// </summary>
        private EventHandler ValueChangedHandler = null;
        public event EventHandler ValueChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                ValueChangedHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                ValueChangedHandler -= value;
            }
        }
        #endregion
    }
}
