/*
 * SerialCOMList keeps serial ports as pairs of port name and description. RefreshSerialCOMList
 * rebuilds the list from plug-and-play device captions queried through WMI, then adds any port the
 * OS reports through SerialPort.GetPortNames that the query missed. GetDeviceID and GetCaption
 * return names and descriptions in the same order, which GetObservableList relies on to pair them
 * by position. CheckCOMChange compares the stored list with the current OS port names without
 * refreshing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Windows;
using System.Management;
using System.Collections.ObjectModel;

namespace MVVMGUITest.MVVM.Models
{
    public class SerialCOMList
    {
        LinkedList<KeyValuePair<string, string>> _COMList = new LinkedList<KeyValuePair<string,string>>();

        public int Count { get { return _COMList.Count<KeyValuePair<string, string>>(); } }
        public string[] GetDeviceID()
        {
            LinkedList<string> L = new LinkedList<string>();
                    // Device ID

                    foreach (KeyValuePair<string, string> str in _COMList)
                    {
                        L.AddLast(str.Key);
                    }
                    
                    return L.ToArray<string>();
        }
        public string[] GetCaption()
        {       
            LinkedList<string> L = new LinkedList<string>();
                    // Caption
                    foreach (KeyValuePair<string, string> str in _COMList)
                    {
                        L.AddLast(str.Value);
                    }
                    return L.ToArray<string>();
        }
        public ObservableCollection<string> GetObservableList()
        {
            ObservableCollection<string> L = new ObservableCollection<string>();
            var Str1 = GetDeviceID();
            var Str2 = GetCaption();
            for (int i = 0; i < Str1.Length; i++)
            {
                // Pairs by index, so "COM3" with "USB Serial Port " becomes "COM3\t(USB Serial
                // Port )", trailing space kept; the split on '(' keeps only the text before any
                // parenthesis.
                L.Add(Str1[i] + "\t(" + Str2[i].Split(new char[] { '(' })[0] + ")");
            }

            return L;
        }
        /// <summary>
        /// Returns a copy, so changes to the returned list leave the stored pairs as they are.
        /// </summary>
        public LinkedList<KeyValuePair<string, string>> GetCOMProperties()
        {
            return new LinkedList<KeyValuePair<string, string>>(_COMList);
        }
        public void RefreshSerialCOMList()
        {
            _COMList.Clear();
            // Plug-and-play devices whose caption contains "(COM", such as "USB Serial Port
            // (COM3)". That caption splits into the key "COM3" and the value "USB Serial Port ".
            // The port part is the last one, so a caption with a parenthesised word before it,
            // such as "Intel(R) SOL (COM4)", still gives the key "COM4".
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'"))
            {
                string[] portList = SerialPort.GetPortNames();

                foreach (ManagementBaseObject str in searcher.Get().Cast<ManagementBaseObject>().ToList())
                {
                    string[] R = str["Caption"].ToString().Split(new char[] { '(' });
                    _COMList.AddLast(new KeyValuePair<string, string>(R[R.Length - 1].Replace(")", ""), R[0]));
                }

                // Names gathered from WMI so far, used to skip OS ports the query already listed.
                string[] CPL = GetDeviceID();

                foreach (string str in portList)
                {
                    // Ports known only to the OS get the generic description "Serial Port".
                    if (!CPL.Contains<string>(str))
                        _COMList.AddLast(new KeyValuePair<string, string>(str, "Serial Port"));
                }
            }
        }
        /// <summary>
        /// Reports a change when the stored entry count differs from the OS port count, or when an
        /// OS port name is missing from the stored names. With COM3 and COM4 stored and reported it
        /// returns false; after COM4 disappears the counts 2 and 1 differ and it returns true.
        /// Callers refresh the list separately.
        /// </summary>
        public bool CheckCOMChange()
        {
            string[] portList = SerialPort.GetPortNames();
            if (portList.Length != this._COMList.Count)
                return true;
            string[] COMID = GetDeviceID();
            foreach (var Id in portList)
            {
                if (!COMID.Contains<string>(Id))
                    return true;
            }
            return false;
        }
    }
}
