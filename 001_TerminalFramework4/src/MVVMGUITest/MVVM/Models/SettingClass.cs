/*
 * SettingClass gathers the application's settings and shared objects: the serial port, the port
 * list, language data and values kept in the setting file. Setting values live in parafile under a
 * "Setting" list, and language entries under a "Language" list where each entry holds a language
 * file path at position 0 and a user guide path at position 1. OpenFile has to run before the
 * file-backed properties are read, since it loads the file, writes defaults when "Setting" is
 * absent and fills in an unset language. Properties read and write parafile directly, and SaveFile
 * writes it to disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;

// Deeps
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Collections.ObjectModel;

//Librarys
using TerminalCustomControl_Framework4;

// Product Libs
using Files;
using MVVMGUITest.Librarys;

namespace MVVMGUITest.MVVM.Models
{
    public class SettingClass : ObservableObject
    {
        // COM PortInfo
        public BaseSerialPort serialPort = new BaseSerialPort();        
        /// <summary>
        /// Filled once by the constructor; refreshing it later is left to callers.
        /// </summary>
        public SerialCOMList _COMList = new SerialCOMList();
        // File
        public PFile parafile = new PFile("setting.evnevio");
        //Timer
        public System.Windows.Threading.DispatcherTimer COMConnectCheckTimer;

        // User Interface Variable
        public BindingObject<string> COMName;
        public Binding COMNameBinding;
        /// <summary>
        /// Created by OpenFile, so it is null until that call.
        /// </summary>
        public LanguageClass language;
        public ModbusViewData ModbusViewData = new ModbusViewData();
        public BindingObject<bool> EnPlugInDectect;

        /// <summary>
        /// The port list is queried here at construction; COMName starts empty and plug-in
        /// detection starts enabled, while COMConnectCheckTimer is not created here.
        /// </summary>
        public SettingClass()
        {
            serialPort = new BaseSerialPort();
            _COMList.RefreshSerialCOMList();
            COMName = new BindingObject<string>(string.Empty);
            EnPlugInDectect = new BindingObject<bool>(true);
        }

        public string[] LanguageList
        {
            get
            {
                var Langlist = new LinkedList<string>();
                foreach(var L in parafile["Language"].GetAllNodesName())
                {
                    Langlist.AddLast(L);
                }
                return Langlist.ToArray<string>();
            }
        }
        public ObservableCollection<string> ObservableLanguageList
        {
            get
            {
                var Langlist = new ObservableCollection<string>();
                foreach (var L in parafile["Language"].GetAllNodesName())
                {
                    Langlist.Add(L);
                }
                return Langlist;
            }
        }
        /// <summary>
        /// Index into LanguageList; a stored -1 means no choice yet, which OpenFile replaces with
        /// DefaultLanguage.
        /// </summary>
        public int SelectedLanguage
        {
            get
            {
                return Convert.ToInt32(parafile["Setting"]["SelectedLanguage"].Value);
            }
            set
            {
                parafile["Setting"]["SelectedLanguage"].Value = value;
            }
            
        }
        /// <summary>
        /// The index picks an entry name from LanguageList, and position 1 of that entry holds its
        /// user guide path; with -1 stored the getter uses DefaultLanguage instead.
        /// </summary>
        public string SelectedUserGuidePath
        {
            get
            {
                if (SelectedLanguage == -1)
                    return (string)parafile["Language"][LanguageList.ElementAt<string>(DefaultLanguage)][1].Data;
                else
                    return (string)parafile["Language"][LanguageList.ElementAt<string>(SelectedLanguage)][1].Data;
            }
            set
            {
                parafile["Language"][LanguageList.ElementAt<string>(SelectedLanguage)][1].Data = value;
            }
        }
        public string Discription { get; set; }
        public bool EnChart { get; set; }
        public int CommandPeriod { get; set; }
        public double AlertCurrent { get; set; }
        public bool EnAlertCurrent { get; set; }

        /// <summary>
        /// Stored under the "CommandPeriod" key, which is separate from the CommandPeriod
        /// auto-property above.
        /// </summary>
        public int RecordPeriodIndex
        {
            get
            {
                return Convert.ToInt32(parafile["Setting"]["CommandPeriod"].Value);
            }
            set
            {
                parafile["Setting"]["CommandPeriod"].Value = value;
            }
        }
        /// <summary>
        /// Maps the stored index to a period: 1 is one second, 5 is one minute, 8 is thirty
        /// minutes. The default 0 and any value outside 1 to 8 give a zero span.
        /// </summary>
        public TimeSpan RecordPeriod
        {
            get
            {
                switch (RecordPeriodIndex)
                {
                    case 1:
                        return new TimeSpan(0, 0, 1);
                    case 2:
                        return new TimeSpan(0, 0, 5);
                    case 3:
                        return new TimeSpan(0, 0, 10);
                    case 4:
                        return new TimeSpan(0, 0, 30);
                    case 5:
                        return new TimeSpan(0, 1, 0);
                    case 6:
                        return new TimeSpan(0, 5, 0);
                    case 7:
                        return new TimeSpan(0, 10, 0);
                    case 8:
                        return new TimeSpan(0, 30, 0);
                    default:
                        return new TimeSpan(0);
                }
            }
        }
        public String RecordLocation
        {
            get
            {
                return (string)parafile["Setting"]["RecordLocation"].Value;
            }
            set
            {
                parafile["Setting"]["RecordLocation"].Value = value;
            }
        }

        public void OpenFile()
        {
            // When the file can't be opened, saving creates it empty, so the check below finds no
            // "Setting" list and writes the defaults.
            if (!parafile.OpenFile())
                parafile.SaveFile();

            if (!parafile.Contain("Setting"))
            {
                parafile.AddList("Setting");
                parafile["Setting"].AddData("CommandPeriod", 0);
                parafile["Setting"].AddData("RecordLocation", "Record");

                // -1 leaves the language unchosen until the end of this method picks one.
                parafile["Setting"].AddData("SelectedLanguage", -1);

                parafile.AddList("Language");
                var L = new Nodes("English");
                L.AddLast(@"Language\eng.sub");
                L.AddLast(@"UserGuide\UserGuide_eng.pdf");
                parafile["Language"].AddNodes(L);
                SaveFile();
            }

            // The local "Record" folder is created first so the fallback below points at a folder
            // that exists; relative names resolve against the process's working directory.
            if (!Directory.Exists("Record"))
                Directory.CreateDirectory("Record");
            if(!Directory.Exists((string)parafile["Setting"]["RecordLocation"].Value))
            {
                MessageBox.Show("Record Location didn't Existed, File Will default Save at Local Record Folder.");
                RecordLocation = "Record";
                SaveFile();
            }

            // Runs after the Language list is in place, since DefaultLanguage reads it.
            language = new LanguageClass();
            if (SelectedLanguage == -1)
                SelectedLanguage = DefaultLanguage;
        }
        public void SaveFile()
        {
            parafile.SaveFile();
        }

        /// <summary>
        /// Looks for the lowercased UI culture name inside each entry's language file path, then
        /// for the two-letter code when no language is chosen yet. With the default entry
        /// "Language\eng.sub" and culture en-US, "en-us" isn't found but "en" is, inside "eng",
        /// giving 0; no match or any exception also gives 0.
        /// </summary>
        public int DefaultLanguage
        {
            get
            {
                try
                {
                    CultureInfo ci = CultureInfo.CurrentUICulture;
                    string CL = ci.Name.ToLower();
                    for (int i = 0; i < parafile["Language"].Count; i++)
                    {
                        if (((string)parafile["Language"][i][0].Data).Contains(CL))
                        {
                            return i;
                        }
                    }
                    if (SelectedLanguage == -1)
                    {
                        CL = ci.TwoLetterISOLanguageName.ToLower();
                        for (int i = 0; i < parafile["Language"].Count; i++)
                        {
                            if (((string)parafile["Language"][i][0].Data).Contains(CL))
                            {
                                return i;
                            }
                        }
                    }
                    return 0;
                }
                catch
                {
                    return 0;
                }
            }
        }
    }
}
