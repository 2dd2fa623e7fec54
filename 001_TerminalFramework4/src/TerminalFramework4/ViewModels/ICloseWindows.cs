/*
 * Declares one read-write Action property, Close, for another object to assign and later invoke.
 */
using System;
using MVVMGUITest.Librarys;
using System.Timers;
using MVVMGUITest.MVVM.Models;
using System.Windows;
using System.IO.Ports;
using Timer = System.Timers.Timer;

namespace TerminalFramework4.ViewModels
{
    interface ICloseWindows
    {
        Action Close { get; set; }
    }

}
