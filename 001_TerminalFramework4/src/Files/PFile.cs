/*
 * Holds an ordered set of named sections (PList) and reads and writes them as a plain UTF-8 text
 * file. Saving builds the whole text through ToString: an "@Start" line, each section's own text,
 * then "@End". OpenFile reads the file back line by line. It starts a section at each "*Name"
 * line, turns every other line into a named entry through StringLineVerify and DataVerify, and
 * adds the section at "*End". Misses by index or name are shown in a message box through
 * ErrHandler, and the call returns null or false. FileName is shared by the save and open methods,
 * and the dialog and rename overloads change it.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;

namespace Files
{
    /// <summary>
    /// Shared by PFile and PList: each error they report is shown as a modal message box with the
    /// given text, and the calling method then carries on.
    /// </summary>
    public static class ErrHandler
    {
        public static void Show(string ErrCode) { MessageBox.Show(ErrCode); }
    }
    public class PFile
    {
        /// <summary>
        /// Sections in file order, which ToString keeps when writing. AddList keeps the names
        /// distinct, but the indexer setters do not check them.
        /// </summary>
        private LinkedList<PList> Data = new LinkedList<PList>();
        public string FileName;

        public PList this[int index]
        {
            get
            {
                try
                {
                    // ElementAt walks from the head, so an index below zero or at Count or beyond
                    // throws; that is reported here and gives null.
                    return Data.ElementAt(index);
                }
                catch (Exception)
                {
                    ErrHandler.Show(ErrorDiscription.NaNIndex + " Name:" + FileName + "this[" + index + "]:get ");
                    return null;
                }
            }

            set
            {
                try
                {
                    // Replaces in place: the new list is linked right after the old node, then the
                    // old node is dropped, so the other sections keep their order. The new list's
                    // name is not checked against the others.
                    LinkedListNode<PList> Old = Data.Find(Data.ElementAt(index));
                    Data.AddAfter(Old, value);
                    Data.Remove(Old);
                }
                catch (Exception)
                {
                    ErrHandler.Show(ErrorDiscription.NaNIndex + " Name:" + FileName + "this[" + index + "]:set ");
                }
            }
        }
        public PList this[string Name]
        {
            get { return Get(Name); }

            set
            {
                try
                {
                    // When Name is missing, Get reports it and gives null. Find then finds no node
                    // and AddAfter throws, so two messages show and nothing changes.
                    LinkedListNode<PList> Old = Data.Find(Get(Name));
                    Data.AddAfter(Old, value);
                    Data.Remove(Old);
                }
                catch (Exception)
                {
                    ErrHandler.Show(ErrorDiscription.NaNName + " Name:" + FileName + "(this[" + Name + "]:set)");
                }
            }
        }
        public  int Count { get { return Data.Count; } }

        public PFile(string FileName) { this.FileName = FileName; }

        public PList Get(string ListName)
        {
            // Linear scan with exact, case-sensitive names, where the first match wins. A miss is
            // reported, so callers that only want to test should use Contain.
            for (int i = 0; i < Data.Count; i++) { if (Data.ElementAt(i).Name == ListName) { return Data.ElementAt(i); } }
            ErrHandler.Show(ErrorDiscription.NaNName + " Name:" + FileName + "(Get(" + ListName + "))");
            return null;
        }

        /// <summary>
        /// Adds an empty section at the end, unless one with this name already exists; in that case
        /// it reports and returns false.
        /// </summary>
        public bool AddList(string ListName)
        {
            if (CheckExist(ListName) == false)
            {
                Data.AddLast(new PList(ListName));
                return true;
            }
            ErrHandler.Show(ErrorDiscription.RepeatedName + "Name:" + FileName + "AddNodes(" + ListName + ")");
            return false;
        }

        /// <summary>
        /// The given object itself is stored, so later changes made through the caller's reference
        /// show up in this file.
        /// </summary>
        public bool AddList(PList List)
        {
            if (CheckExist(List.Name) == false)
            {
                Data.AddLast(List);
                return true;
            }
            ErrHandler.Show(ErrorDiscription.RepeatedName + "Name:" + FileName + "AddNodes(" + List.Name + ")");
            return false;
        }

        public string[] GetAllListName()
        {
            LinkedList<string> Names = new LinkedList<string>();
            foreach (PList LL in Data)
            {
                Names.AddLast(LL.Name);
            }
            return Names.ToArray();
        }

        public bool RemoveList(string Name)
        {
            try
            {
                // Loops over a snapshot of the names, so removing does not change the collection
                // being enumerated. Every section with that name goes, and a name that is absent
                // still returns true.
                foreach (string i in GetAllListName())
                {
                    if (i == Name) { Data.Remove(Get(i)); }
                }
                return true;
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + FileName + "  Remove(" + Name + ")");
                return false;
            }
        }

        public void RemoveLastList()
        {
            try
            {
                // On an empty file RemoveLast throws, and that is reported here.
                Data.RemoveLast();
            }
            catch (Exception)
            {
                ErrHandler.Show(ErrorDiscription.NaNData + " Name:" + FileName + "  RemoveLastList()");
            }
        }

        public void Clear()
        {
            Data.Clear();
        }

        public bool Contain(string s)
        {
            // Same test as CheckExist but public; unlike Get, a miss shows no message.
            foreach (PList i in Data) { if (i.Name == s) { return true; } }
            return false;
        }

        public bool SaveFile() { return SaveFile(FileName, false); }
        public bool SaveFile(string NewFileName)
        {
            // FileName changes before the write, so it keeps the new name even if the write fails.
            FileName = NewFileName;
            return SaveFile(FileName, false);
        }
        public bool SaveFileDialog()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            // A cancelled dialog returns false and leaves FileName unchanged.
            if (sfd.ShowDialog() == true)
            {
                FileName = sfd.FileName;
                return SaveFile(FileName, false);
            }
            return false;
        }
        public bool SaveFile(string FileName, bool append)
        {
            FileStream FS;
            // The stream is opened outside the try, so a bad path or a locked file throws to the
            // caller instead of returning false.
            if (append == true) { FS = new FileStream(FileName, FileMode.Append); }
            else { FS = new FileStream(FileName, FileMode.Create); }
            // Closed, with its stream, on every way out, a failed write included.
            using StreamWriter SW = new StreamWriter(FS, Encoding.UTF8);
            try
            {
                SW.Write(ToString());
                SW.Close();
                return true;
            }
            catch (Exception) { return false; }
        }

        public bool OpenFile(string FileName)
        {
            // Openning stays false until an @Start line, so earlier lines are skipped. NewList
            // holds the section being read, and entries that come before any *Name header go into
            // the list named NaN.
            bool Openning = false;
            PList NewList = new PList("NaN");

            if (File.Exists(FileName))
            {
                // Sections already held are dropped before reading. A file that stops part way
                // therefore leaves only what was read, while a missing file clears nothing and
                // returns false.
                Data.Clear();
                // Both are closed on every way out of this block, a missing "@End" or a throw included.
                using FileStream FS = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                using StreamReader SR = new StreamReader(FS, Encoding.UTF8);
                string s;
                while ((s = SR.ReadLine()) != null)
                {
                    string ss="";
                    // Keeps the text before the first "//", so "Rate,1/2 //x" yields "Rate,1/2 ".
                    if (s.Contains("//")) { ss = s.Substring(0, s.IndexOf("//")); }
                    else { ss = s; }
                    // Tabs anywhere in the line are removed but spaces are kept, so a line of "
                    // @Start" falls to the default case.
                    if (ss.Contains("\t")) { ss = ss.Replace("\t", ""); }
                    switch (ss)
                    {
                        case "@Start": Openning = true; break;
                        // This is the only way to return true. Reaching the end of the file
                        // without @End returns false, and the sections read so far are kept.
                        case "@End": FS.Close(); SR.Close(); return true;
                        // Matched before the Openning check, so it adds NewList even outside
                        // @Start. Adding the same NewList a second time is refused by AddList as a
                        // repeated name.
                        case "*End": AddList(NewList); break;
                        case "": break;
                        default:
                            if (Openning == false) { break; }
                            // A header such as *Motor starts a section named Motor, and all
                            // leading stars are trimmed. The previous section is kept only if a
                            // *End came before this header.
                            if (ss.First() == '*')
                            {
                                NewList = new PList(ss.TrimStart('*'));
                                break;
                            }
                            // A line with no text name gives null and is skipped.
                            Nodes nodes = StringLineVerify(ss);
                            if (nodes != null) { NewList.AddNodes(nodes); }
                            break;
                    }
                }
            }
            return false;
        }

        public bool OpenFile()
        {
            return OpenFile(FileName);
        }
        public bool OpenFileDialog()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            // ShowDialog returns a nullable bool, which the cast unwraps. A cancel gives false and
            // leaves FileName unchanged.
            if ((bool)ofd.ShowDialog() == true)
            {
                FileName = ofd.FileName;
                return OpenFile(FileName);
            }
            return false;
        }

        private Nodes StringLineVerify(string StrLine) //字串分類原理     /Node= {{data,variable},{data,variable}}/AllNodes = {Node,Node,Node}
        {
            LinkedList<Node> Line = new LinkedList<Node>();

            // Title,"a,b",5 splits on quotes into Title, then a,b, then ,5. Pieces that start or
            // end with a comma are split again on commas, while a,b is kept whole as one value, so
            // commas inside quotes survive.
            if (StrLine.Contains('"'))    //含有 " 
            {
                string[] SAc = StrLine.Split('"');      //根據 " 分離出各個含有不同特性的字串
                int Count=0;
                // Count is the piece's place among the quote-split pieces. In Name,"",3 the empty
                // piece at place 1 is neither first nor last, so it becomes an empty text value.
                foreach (string SAd in SAc)
                {
                    // If the Node constructor throws on a whole quoted piece, the error is
                    // swallowed and the piece is left out of the line.
                    if (SAd != "")      
                    {
                        if (SAd.First() !=',' && SAd.Last() !=',')      //可能是Node  or  中文字
                        { try { Line.AddLast(new Node(SAd)); } catch (Exception) { } }
                        else                                //可能是AllNode  or  中文字
                        {
                            foreach (String s in SAd.Split(',')) { if (s != "") { Line.AddLast(DataVerify(s)); } }
                        }
                    }
                    // The empty piece before a leading quote is skipped, so the line "Port 1",9600 is
                    // named Port 1.
                    else if (SAd == "" & Count != 0 & Count!= SAc.Length-1)  //無效數值不處理，但不是最後一位的無效數值代表String  /加入""值
                    { Line.AddLast(new Node(SAd, Variable.String)); }
                    Count++;
                }
            }
            else                           
            {
                // Empty pieces are skipped, so A,,1 gives the name A and one value.
                foreach (string s in StrLine.Split(','))  //各個Node分離
                {
                    if(s!="") { Line.AddLast(DataVerify(s)); }
                }
            }
            // Returns null when the first value is not text, e.g. "1,2", or when there is none, e.g. ",,".
            if (Line.Count == 0 || Line.First().Variable != Variable.String ) { return null; }
            // The first value is taken off as the entry name, and the remaining values become its
            // data in order.
            string NodesName = (string)Line.ElementAt(0).Data;
            Line.RemoveFirst();
            return new Nodes(NodesName, Line.ToArray());
        }


        /// <summary>
        /// Tries each reading in turn and returns the first that works. The order is: an explicit
        /// cast such as (int)5, a d/D/f/F suffix, a number with one dot, a whole number, the
        /// True/False words, then 0x hex and 0b binary. Anything else is kept as the text itself,
        /// and empty input gives null.
        /// </summary>
        private Node DataVerify(string Data)
        {
            string[] Cast;
            char[] DeFloat = { 'f', 'd', 'D', 'F' };
            if (Data == "") { return null; }
            try
            {
                //Casting Verify
                if (Data.Contains('(') && Data.Contains(')'))
                {
                    // (int)5 becomes int)5 after the trim, then splits on ) into int and 5. Any
                    // piece holding both brackets comes here, so f(x) gives the unknown type f(x
                    // and is kept as text.
                    Cast = Data.TrimStart('(').Split(')');
                    // A failed conversion, e.g. (byte)300, shows a message box and keeps the whole
                    // piece as text.
                    switch (Cast[0])
                    {
                        case "double":
                        // Trailing suffix letters are dropped first, so (double)2.5d reads 2.5.
                        case "Double": return new Node(Convert.ToDouble(Cast[1].TrimEnd(DeFloat)));
                        case "float":
                        case "Float": return new Node((float)Convert.ToDouble(Cast[1].TrimEnd(DeFloat)));
                        case "byte":
                        case "Byte": return new Node(Convert.ToByte(Cast[1]));
                        case "bool":
                        case "Bool":
                        case "Boolean":
                            // The one-letter forms T/t/1 and F/f/0 are handled here. Longer text
                            // goes to Convert.ToBoolean, which takes true or false in any letter
                            // case.
                            if (Cast[1].Trim(' ').Length == 1)
                            {
                                switch (Cast[1].Trim(' '))
                                {
                                    case "T":
                                    case "1":
                                    case "t": return new Node(true);
                                    case "F":
                                    case "f":
                                    case "0": return new Node(false);
                                }
                            }
                            return new Node(Convert.ToBoolean(Cast[1]));
                        case "Int":
                        case "int":
                        case "int32":
                        case "Int32": return new Node(Convert.ToInt32(Cast[1]));
                        case "int64":
                        case "Int64": return new Node(Convert.ToInt64(Cast[1]));
                        case "Char":
                        case "char": return new Node(Convert.ToChar(Cast[1]));
                        case "String":
                        case "string": return new Node(Cast[1]);
                        default: return new Node(Data);
                    }
                }
            }
            catch (Exception) { MessageBox.Show("Casting Verify Fail!! (" + Data + ")"); return new Node(Data); }
            
            // 2.5d gives a double and 3f a float. A word ending in one of these letters, such as
            // Field, fails to parse and falls through with no message; 0x1F also fails here and is
            // read as hex below.
            try { switch (Data.Last()) { case 'd': return new Node(Double.Parse(Data.TrimEnd('d'))); case 'D': return new Node(Double.Parse(Data.TrimEnd('D'))); case 'f': return new Node((float)Double.Parse(Data.TrimEnd('f'))); case 'F': return new Node((float)Double.Parse(Data.TrimEnd('F'))); } }
            catch (Exception) { }

            // Exactly one dot means a decimal, e.g. 1.5 or -0.5. A value like 1.2.3 is passed on
            // and ends as text.
            if (Data.Count((char f) => { return f == '.'; }) == 1) { try { return new Node(Convert.ToDouble(Data)); } catch (Exception) { } }
            // Digits only give a long, e.g. 42, or 12 from 012. A value too big for a long is
            // caught and ends as text.
            if (Data.All(char.IsDigit)) { try { return new Node(Convert.ToInt64(Data)); } catch (Exception) { } }
            // Covers a single leading minus, e.g. -7.
            if (Data.Count((char f) => { return f == '-'; }) == 1 && Data.First() == '-' && Data.Trim('-').All(char.IsDigit)) { try { return new Node(Convert.ToInt64(Data)); } catch (Exception) { } }
            // Only these exact spellings match, so TRUE stays text.
            switch (Data) { case "True":case "true": return new Node(true); case "False":case "false": return new Node(false); }
            // Only the hex and binary checks see trimmed text. The checks above use the piece as
            // it is, so " 9600" from the line Baud, 9600 is kept as text.
            string Process = Data.Trim(' ');
            if (Process.Length > 1 && Process.ElementAt(0) == '0')
            {
                // Parsed as UInt32 and widened, so "0xFFFFFFFF" is 4294967295. More than eight
                // hex digits fail, and the value is kept as text.
                if (Process.ElementAt(1) == 'X' || Process.ElementAt(1) == 'x') { try { return new Node(UInt32.Parse(Process.Split(Process.ElementAt(1))[1], System.Globalization.NumberStyles.HexNumber), Variable.Hex); } catch (Exception) { } }
                // 0b101 splits on b into 0 and 101, which is read in base 2 as 5. A digit other
                // than 0 or 1, e.g. 0b12, makes the conversion throw, and the value stays text.
                if (Process.ElementAt(1) == 'b' || Process.ElementAt(1) == 'B') { if (Process.Split(Process.ElementAt(1))[1].All(char.IsDigit)) { try { return new Node(Convert.ToInt64(Process.Split(Process.ElementAt(1))[1], 2), Variable.Binary); } catch { } } }
            }
            return new Node(Data);
        }
        public override string ToString()
        {
            string txt = "@Start\r\n\r\n";
            foreach (PList i in Data) { txt += i.ToString() + "\r\n"; } 
            return txt + "@End";
        }
        /// <summary>
        /// Exact, case-sensitive name match.
        /// </summary>
        private bool CheckExist(string Name)
        {
            foreach (PList PL in Data) { if (PL.Name == Name) { return true; } }
            return false;
        }
        /// <summary>
        /// Message texts for ErrHandler. The PF codes tell PFile errors apart from the L codes used
        /// by PList.
        /// </summary>
        private static class ErrorDiscription
        {
            public static string NaNIndex = "#E(PF0) : Index Didn't Existed.";
            public static string NaNData = "#E(PF1) : Data Didn't Existed.";
            public static string NaNNode = "#E(PF2) : Old List Is Null, Denied of Data Setting.";
            public static string NaNName = "#E(PF3) : Name Didn't Existed.";
            public static string RepeatedName = "#E(PF4) : Name is Repeated.";
        }
    }
}
