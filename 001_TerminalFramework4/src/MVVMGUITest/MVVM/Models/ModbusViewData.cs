/*
 * Keeps a list of sensor settings, one per unique address. It turns flag changes on each sensor
 * into queues of addresses waiting for an action. AddSenser subscribes to a sensor's Reset, Mode,
 * Delete and AddressChange flags. Setting one of them enqueues the sensor's address, or for an
 * address change the pair of old and new address, at most once while it is queued. The interrupt
 * properties report whether a queue is non-empty. Consumers dequeue the entries themselves.
 * Enumeration hands out a fresh instance over the same list, with its own position.
 */
using TerminalCustomControl_Framework4;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MVVMGUITest.MVVM.Models
{
    public class ModbusViewData : IEnumerator, IEnumerable
    {
        /// <summary>
        /// Filled only by the handlers added in AddSenser. Clear and Remove leave these queues
        /// untouched.
        /// </summary>
        public Queue<byte> ResetAddressBuffer = new Queue<byte>();
        public Queue<byte> ModeAddressBuffer = new Queue<byte>();
        public Queue<byte> DeleteAddressBuffer = new Queue<byte>();
        public Queue<KeyValuePair<byte,byte>> ChangeAddressBuffer = new Queue<KeyValuePair<byte, byte>>();

        /// <summary>
        /// True while at least one address is waiting in the matching queue.
        /// </summary>
        public bool ResetInterruptFlag { get { if (ResetAddressBuffer.Count > 0) { return true; } return false; } }
        public bool ModeInterruptFlag { get { if (ModeAddressBuffer.Count > 0) { return true; } return false; } }
        public bool DeleteInterruptFlag { get { if (DeleteAddressBuffer.Count > 0) { return true; } return false; } }
        public bool ChangeAddressInterruptFlag { get { if (ChangeAddressBuffer.Count > 0) { return true; } return false; } }

        /// <summary>
        /// Holds the bindable state of one sensor. Writing its flag objects drives the queues of
        /// its owning ModbusViewData.
        /// </summary>
        public class SenserSetting
        {
            private bool _reloadflag = false;
            public bool RetryFlag = false;
            private System.Windows.Threading.DispatcherTimer ReloadTimer = null;

            /// <summary>
            /// Setting true starts a one-minute DispatcherTimer whose tick sets the flag back to
            /// false. Setting false stops and drops the timer and sets RetryFlag. Writing the
            /// current value does nothing, so the timer fires at most once for each change to true.
            /// </summary>
            public bool ReloadFlag
            {
                get { return _reloadflag; }
                set
                {
                    if (value != _reloadflag)
                    {
                        _reloadflag = value;

                        if (_reloadflag == true)
                        {
                            if (ReloadTimer == null)
                            {
                                ReloadTimer = new System.Windows.Threading.DispatcherTimer();
                            }

                            if (ReloadTimer.IsEnabled == false)
                            {
                                // The interval is a TimeSpan of 0 hours, 1 minute and 0 seconds.
                                ReloadTimer.Interval = new TimeSpan(0, 1, 0);
                                ReloadTimer.Tick += ((sender, e) =>
                                {
                                    ReloadFlag = false;
                                });
                                ReloadTimer.Start();
                            }
                        }
                        else
                        {
                            // Reached either from the timer's own tick or from a caller clearing
                            // the flag early. Both paths set RetryFlag.
                            if (ReloadTimer.IsEnabled == true)
                            {
                                ReloadTimer.Stop();
                            }
                            RetryFlag = true;
                            ReloadTimer = null;
                        }
                    }
                }
            }
            public BindingObject<byte> Address = new BindingObject<byte>();
            public BindingObject<DisplayPanel.MeasureType_t> MeasMode = new BindingObject<DisplayPanel.MeasureType_t>();
            public BindingObject<bool> EnTemp = new BindingObject<bool>();
            public BindingObject<bool> EnModel = new BindingObject<bool>();
            /// <summary>
            /// Zero means no address change is pending. A nonzero value is taken as the new
            /// address.
            /// </summary>
            public BindingObject<byte> AddressChangeFlag = new BindingObject<byte>();

            public BindingObject<bool> ResetFlag = new BindingObject<bool>();
            public BindingObject<bool> ModeFlag = new BindingObject<bool>();
            public BindingObject<bool> DeleteFlag = new BindingObject<bool>();

            public BindingObject<bool> IsStart = new BindingObject<bool>();

            public SenserSetting()
            {
                Address.Object = 0x01;
                MeasMode.Object = DisplayPanel.MeasureType_t.DC;
                EnTemp.Object = true;
                EnModel.Object = false;
                ResetFlag.Object = false;
                ModeFlag.Object = false;
                AddressChangeFlag.Object = 0x00;
                DeleteFlag.Object = false;
                IsStart.Object = false;
            }

            /// <summary>
            /// Fields not set here keep default(T), which is false or 0x00, the same values the
            /// parameterless constructor sets.
            /// </summary>
            public SenserSetting(byte address, DisplayPanel.MeasureType_t measMode, bool enTemp, bool enModel)
            {
                Address.Object = address;
                MeasMode.Object = measMode;
                EnTemp.Object = enTemp;
                EnModel.Object = enModel;
            }
        }

        private LinkedList<SenserSetting> SenserList = new LinkedList<SenserSetting>();
        private int position = -1;

        public ModbusViewData()
        {

        }

        public void Clear()
        {
            SenserList.Clear();
        }

        /// <summary>
        /// Returns false without adding anything when a sensor with the same address is already
        /// listed. The byte argument selects the address indexer, not the position indexer.
        /// </summary>
        public bool AddSenser(SenserSetting senser)
        {
            if (this[senser.Address.Object] != null)
            {
                return false;
            }
            else
            {
                SenserList.AddLast(senser);
                // The handler reads Address when the event fires, so the queued address is the
                // sensor's address at that moment.
                senser.ResetFlag.PropertyChanged += ((sender, e) =>
                {
                    if (senser.ResetFlag.Object == true && ResetAddressBuffer.Contains(senser.Address.Object) == false)
                    {
                        ResetAddressBuffer.Enqueue(senser.Address.Object);
                    }
                });
                senser.ModeFlag.PropertyChanged += ((sender, e) =>
                {
                    if (senser.ModeFlag.Object == true && ModeAddressBuffer.Contains(senser.Address.Object) == false)
                    {
                        ModeAddressBuffer.Enqueue(senser.Address.Object);
                    }
                });
                senser.DeleteFlag.PropertyChanged += ((sender, e) =>
                {
                    if (senser.DeleteFlag.Object == true && DeleteAddressBuffer.Contains(senser.Address.Object) == false)
                    {
                        DeleteAddressBuffer.Enqueue(senser.Address.Object);
                    }
                });
                // For example, a sensor at 0x03 with AddressChangeFlag set to 0x05 enqueues the
                // pair (0x03, 0x05). Setting 0x05 again while that pair is queued adds nothing.
                senser.AddressChangeFlag.PropertyChanged += ((sender, e) =>
                {
                    if (senser.AddressChangeFlag.Object != 0x00 && ChangeAddressBuffer.Contains(new KeyValuePair<byte,byte>(senser.Address.Object,senser.AddressChangeFlag.Object)) == false)
                    {
                        ChangeAddressBuffer.Enqueue(new KeyValuePair<byte, byte>(senser.Address.Object, senser.AddressChangeFlag.Object));
                    }
                });

                return true;
            }
        }

        public bool Remove(SenserSetting senser)
        {
            return SenserList.Remove(senser);
        }

        public int Count()
        {
            return SenserList.Count();
        }

        /// <summary>
        /// Returns null on an empty list. Otherwise ElementAt walks from the head and throws for an
        /// index out of range.
        /// </summary>
        public SenserSetting this[int index]
        {
            get
            {
                if (SenserList.Count > 0)
                {
                    return SenserList.ElementAt<SenserSetting>(index);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Linear search returning the first sensor whose Address matches, or null. An int argument
        /// such as data[2] uses the position indexer instead.
        /// </summary>
        public SenserSetting this[byte address]
        {
            get
            {
                foreach (SenserSetting senser in SenserList)
                {
                    if (senser.Address.Object == address)
                    {
                        return senser;
                    }
                }
                return null;
            }
        }

        public bool Contain(byte address)
        {
            foreach (SenserSetting senser in SenserList)
            {
                if (senser.Address.Object == address)
                {
                    return true;
                }
            }
            return false;
        }

        public ModbusViewData(LinkedList<SenserSetting> series)
        {
            SenserList = series;
        }

        private IEnumerator GetEnumerator()
        {
            return this;
        }

        bool IEnumerator.MoveNext()
        {
            position++;
            return (position < SenserList.Count);
        }

        void IEnumerator.Reset()
        {
            position = -1;
        }

        /// <summary>
        /// The new instance shares SenserList but starts at position -1, so separate loops over the
        /// same data do not disturb each other.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ModbusViewData(SenserList);
        }

        /// <summary>
        /// ElementAt walks the linked list from its head on every read.
        /// </summary>
        public object Current
        {
            get
            {
                try
                {
                    return SenserList.ElementAt(position);
                }
                catch (IndexOutOfRangeException)
                {
                    throw new System.InvalidOperationException();
                }
            }
        }
    }

}
