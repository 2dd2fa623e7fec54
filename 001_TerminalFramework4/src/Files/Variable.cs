/*
 * Lists eleven value kinds by name, from numeric and text types to Hex, Binary and NaN.
 */
using System;

namespace Files
{
    public enum Variable
    {
        Double, Float, Char, Boolean, String, Int, Byte, Long, Hex, Binary, NaN,
    }
}
