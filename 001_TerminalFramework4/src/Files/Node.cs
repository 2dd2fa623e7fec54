/*
 * Node stores one value together with a Variable tag that decides how the value is read, written
 * and printed. Constructors either infer the tag from the value's runtime type through NewData or
 * take it from the caller, and then store the value through the Data setter, which converts it to
 * the tag's type. Reading Data unboxes by the same tag and yields null when the stored object
 * doesn't match. ToString turns the value into a typed text form, such as a "d" suffix for doubles
 * or a "0x" prefix for hex, and Nodes builds its comma-separated output from it.
 */
using System;
using Files;
using System.Windows;

namespace Files
{
    public class Node
    {
        /// <summary>
        /// Boxed value of the type named by V_t; it stays null when no setter call succeeds, as
        /// with an unrecognised type.
        /// </summary>
        private object _Data;
        /// <summary>
        /// Type tag, set by a constructor or NewData before the first store, because the Data
        /// setter reads it to pick the conversion.
        /// </summary>
        private Variable V_t;
        public Variable Variable
        {
            get
            {
                return V_t;
            }
        }

        public object Data
        {
            get
            {
                try
                {
                    // Each tag unboxes to exactly one type, with Binary sharing int and Hex
                    // sharing long. A mismatched or null _Data makes the cast throw, which is
                    // caught here, so callers get null instead of an exception; a NaN tag also
                    // gives null.
                    switch (V_t)
                    {
                        case Variable.Double:
                            return (double)_Data;

                        case Variable.Float:
                            return (float)_Data;

                        case Variable.Binary:
                        case Variable.Int:
                            return (int)_Data;

                        case Variable.String:
                            return (string)_Data;

                        case Variable.Char:
                            return (char)_Data;

                        case Variable.Byte:
                            return (byte)_Data;

                        case Variable.Boolean:
                            return (bool)_Data;

                        case Variable.Hex:
                        case Variable.Long:
                            return (long)_Data;

                        default:

                            return null;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                try
                {
                    switch (V_t)
                    {
                        case Variable.Double:
                            // Casting through dynamic allows numeric conversion of a boxed value.
                            // For example, a boxed int 5 on a Double node becomes 5.0, where a
                            // plain unbox would throw. On failure E_N1 is shown and _Data keeps
                            // its old value.
                            _Data = (double)(dynamic)value;
                            break;

                        case Variable.Float:
                            _Data = (float)(dynamic)value;
                            break;

                        // Binary keeps an int just like Int, and Hex below keeps a long like Long;
                        // only ToString formats them differently.
                        case Variable.Binary:
                        case Variable.Int:
                            _Data = (int)(dynamic)value;
                            break;

                        case Variable.String:
                            // Only a string or null converts here; a number on a String node has
                            // no conversion, throws, and ends in E_N1.
                            _Data = (string)(dynamic)value;
                            break;

                        case Variable.Char:
                            _Data = (char)(dynamic)value;
                            break;

                        case Variable.Byte:
                            _Data = (byte)(dynamic)value;
                            break;

                        case Variable.Boolean:
                            _Data = (bool)(dynamic)value;
                            break;

                        case Variable.Long:
                        case Variable.Hex:
                            _Data = (long)(dynamic)value;
                            break;

                        // Tags without a case, such as NaN, refuse the value with E_N2 and leave
                        // _Data untouched.
                        default:
                            MessageBox.Show(ErrorDiscription.E_N2 + "(" + V_t.ToString() + ")");
                            break;
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show(ErrorDiscription.E_N1);
                }
            }
        }
        /// <summary>
        /// The tag is inferred from the value's runtime type; a null argument throws from
        /// Data.GetType() in NewData, since nothing catches it there.
        /// </summary>
        public Node(object Data)
        {
            NewData(Data);
        }
        /// <summary>
        /// The tag comes from the caller and the setter converts the long, so new Node(255,
        /// Variable.Hex) stores 255 as a long and prints "0xff", while a String tag cannot take the
        /// number and shows E_N1.
        /// </summary>
        public Node(long Data, Variable Variable)
        {
            V_t = Variable;
            this.Data = Data;
        }
        /// <summary>
        /// These are unbox casts, so Data must already have the exact type for its tag: a boxed int
        /// with Variable.Double throws InvalidCastException out of the constructor. Char, Byte and
        /// any other tag fall to NewData, which ignores the given Variable and infers the tag from
        /// the value.
        /// </summary>
        public Node(object Data, Variable Variable)
        {
            switch(Variable)
            {
                case Files.Variable.Double:
                    V_t = Variable;
                    this.Data = (double)Data;
                    break;

                case Files.Variable.Float:
                    V_t = Variable;
                    this.Data = (float)Data;
                    break;

                case Files.Variable.Int:
                    V_t = Variable;
                    this.Data = (int)Data;
                    break;

                case Files.Variable.String:
                    V_t = Variable;
                    this.Data = (string)Data;
                    break;

                case Files.Variable.Boolean:
                    V_t = Variable;
                    this.Data = (bool)Data;
                    break;

                case Files.Variable.Long:
                    V_t = Variable;
                    this.Data = (long)Data;
                    break;

                case Files.Variable.Hex:
                    V_t = Variable;
                    this.Data = (long)Data;
                    break;

                case Files.Variable.Binary:
                    V_t = Variable;
                    this.Data = (int)Data;
                    break;

                default:
                    NewData(Data);
                    break;
            }
        }
        /// <summary>
        /// Maps the runtime type name to a tag; an Int16 gets the Int tag and the setter widens it
        /// to int. An unlisted type shows E_N0 and gets the NaN tag, after which the setter also
        /// shows E_N2, so _Data stays null.
        /// </summary>
        protected void NewData(object Data)
        {
            switch (Data.GetType().Name)
            {
                case "Double":
                    V_t = Variable.Double;
                    break;

                case "Single":
                    V_t = Variable.Float;
                    break;

                case "Int32":
                    V_t = Variable.Int;
                    break;

                case "Int16":
                    V_t = Variable.Int;
                    break;

                case "String":
                    V_t = Variable.String;
                    break;

                case "Char":
                    V_t = Variable.Char;
                    break;

                case "Byte":
                    V_t = Variable.Byte;
                    break;

                case "Boolean":
                    V_t = Variable.Boolean;
                    break;

                case "Int64":
                    V_t = Variable.Long;
                    break;

                default:
                    MessageBox.Show(ErrorDiscription.E_N0 + "(" + Data.GetType().Name + ")");
                    V_t = Variable.NaN;
                    break;
            }
            this.Data = Data;
        }

        /// <summary>
        /// Reads _Data directly rather than through Data, so the text comes from the stored object
        /// without the getter's null fallback.
        /// </summary>
        public override string ToString()
        {
            switch (Variable)
            {
                case Variable.Boolean:
                    return _Data.ToString();

                case Variable.Double:
                    return _Data.ToString() + "d";

                case Variable.Float:
                    return _Data.ToString() + "f";

                case Variable.String:
                    return "\"" + _Data.ToString() + "\"";

                case Variable.Int:
                    return _Data.ToString();

                case Variable.Long:                    
                    return (long)_Data + "";

                case Variable.Hex:
                    // Hex prints lowercase digits padded to two: 10 gives "0x0a", 255 gives
                    // "0xff", and 4096 gives "0x1000" with no further padding.
                    if ((long)_Data < 16)
                        return "0x0" + Convert.ToString((long)_Data, 16);
                    else
                        return "0x" + Convert.ToString((long)_Data, 16);

                case Variable.Binary:
                    // Binary pads to at least eight digits: 5 gives "101" and then "0b00000101",
                    // while 300 already has nine digits and stays "0b100101100".
                    string R = Convert.ToString((int)_Data, 2);
                    while (R.Length < 8)
                        R = "0" + R;
                    return "0b" + R;
                // Char and Byte have no case here, so a Char node holding 'a' prints as (Char)a.
                default:
                    // A NaN node stores nothing, so _Data may be null here.
                    return "(" + Variable.ToString() + ")" + _Data;
            }
        }

        /// <summary>
        /// Message texts shown when the Data setter or NewData fails.
        /// </summary>
        static class ErrorDiscription
        {
            public static string E_N0 = "#E(N0) : Node Variable Type Verify Error";
            public static string E_N1 = "#E(N1) : Node Value Setting Error, Because of Difference Variable Type";
            public static string E_N2 = "#E(N2) : Node's Variable Type Is Null, Denied of Value Setting ";
        }
    }
}
