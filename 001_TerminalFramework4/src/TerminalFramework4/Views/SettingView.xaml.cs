/*
 * Settings panel that reads and writes values held by a shared SettingClass: serial port choice,
 * plug-in detection flag, record period, record folder and language. The constructor copies stored
 * values into the controls and binds the labels to the current language pack, and the Loaded
 * handler fills the port and language lists again. Choosing a port closes any open port and tries
 * to open the new one, keeping the outcome in connectState. Every language change or reset then
 * reads connectState to reprint the status line in the new language. Most changes are saved at
 * once through SaveFile.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MVVMGUITest;
using MVVMGUITest.MVVM.Models;
using System.Windows.Forms;
using TerminalCustomControl_Framework4;
using System.Diagnostics;
using TerminalFramework4.Views;

namespace TerminalFramework4.Views
{
    /// <summary>
    /// SettingView.xaml 的互動邏輯
    /// </summary>
    public partial class SettingView : System.Windows.Controls.UserControl
    {
        #region Property
        /// <summary>
        /// Outcome of the last port attempt. It picks which language string the status line shows,
        /// and starts at SelectCOM before any port is tried.
        /// </summary>
        public enum COMConnectState
        {
            Connected, ConnectFail, SelectCOM
        }
        #endregion
        public COMConnectState connectState = COMConnectState.SelectCOM;
        private readonly SettingClass settingClass;
        //構造函数
        public SettingView(SettingClass settingClass)
        {
            InitializeComponent();
            this.settingClass = settingClass;
            Com_VerifyText.Text = "Please Selected COM";
            comboCOM.ItemsSource = settingClass._COMList.GetObservableList();
            comboCOM.SelectedItem = settingClass.COMName.Object;
            // The selected item is assigned just above, before these handlers are attached, so
            // that first selection does not write back into COMName.
            comboCOM.SelectionChanged += ComboCOM_SelectionChanged;
            comboCOM.DropDownClosed += ComboCOM_DropDownClosed;
            EnPlugInDetect.IsChecked = settingClass.EnPlugInDectect.Object;
            PeriodBox.SelectedIndex = settingClass.RecordPeriodIndex;
            RecordLocationTextBox.Text = settingClass.RecordLocation;
            // Labels bind to Binding objects from settingClass.language instead of copying text,
            // unlike the status line, which is set by hand wherever the language changes.
            MainTitle.SetBinding(TextBlock.TextProperty, settingClass.language.Setting_MainTitle.Binding);
            SubTitle_Connection.SetBinding(TextBlock.TextProperty, settingClass.language.Setting_SubTitle_Connection.Binding);
            SubTitle_DataRecord.SetBinding(TextBlock.TextProperty, settingClass.language.Setting_SubTitle_DataRecord.Binding);
            SubTitle_Display.SetBinding(TextBlock.TextProperty, settingClass.language.Setting_SubTitle_Display.Binding);
            Label_Period.SetBinding(ContentProperty, settingClass.language.Setting_label_Period.Binding);
            Label_RecordLocation.SetBinding(ContentProperty, settingClass.language.Setting_label_RecordLocation.Binding);
            Label_Language.SetBinding(ContentProperty, settingClass.language.Setting_label_Language.Binding);
            Edit_Button.SetBinding(ContentProperty, settingClass.language.Setting_button_Edit.Binding);
            default_button.SetBinding(ContentProperty, settingClass.language.Setting_button_default.Binding);
            FOpenFileLocationText.SetBinding(TextBlock.TextProperty, settingClass.language.Setting_OpenFolderPopup.Binding);
            Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_SelectCOM.Object;
        }

        #region Custom Event 

        /// <summary>
        /// Raised after a language pack opens successfully, from both the language list and the
        /// default button, so subscribers can react to the new text.
        /// </summary>
        public event EventHandler LanguageChangeExeption;

        protected void OnLanguageChangeExeption()
        {
            if (LanguageChangeExeption != null)
            {
                LanguageChangeExeption(this, new EventArgs());//觸發事件
            }
        }

        #endregion 

        #region ComboBox

        #region CommunicationSetting


        /// <summary>
        /// The port name is the item text before its first tab, so an item "COM3\tUSB Serial" gives
        /// "COM3". Any open port is closed first, then the bool from Initial sets both the status
        /// text and connectState. Closing the list with no item selected resets the state to
        /// SelectCOM.
        /// </summary>
        private void ComboCOM_DropDownClosed(object sender, EventArgs e)
        {
            if (comboCOM.SelectedIndex != -1)
            {
                if (settingClass.serialPort.IsOpen)
                {
                    settingClass.serialPort.Close();
                }
                string COMName = comboCOM.SelectedItem.ToString().Split('\t')[0];
                if (settingClass.serialPort.Initial(COMName))
                {
                    Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_Connected.Object;
                    connectState = COMConnectState.Connected;
                }
                else
                {
                    Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_ConnectFail.Object;
                    connectState = COMConnectState.ConnectFail;
                }
            }
            else
            {
                Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_SelectCOM.Object;
                connectState = COMConnectState.SelectCOM;
            }
        }

        private void ComboCOM_DropDownOpened(object sender, EventArgs e)
        {
            // The list is rebuilt only when CheckCOMChange reports a change. Clearing ItemsSource
            // to null before assigning it again makes the combo box read the items anew.
            if (settingClass._COMList.CheckCOMChange()) //如果COM插頭有變動的話
            {
                settingClass._COMList.RefreshSerialCOMList();//重新搜尋COM號
                comboCOM.ItemsSource = null;//固Flush
                comboCOM.ItemsSource = settingClass._COMList.GetObservableList();
            }
            // This second check catches a combo box whose item count no longer matches the port
            // list, even when no change was reported.
            if (comboCOM.Items.Count != settingClass._COMList.Count)
            {
                comboCOM.ItemsSource = null;
                comboCOM.ItemsSource = settingClass._COMList.GetObservableList();
            }
        }

        private void ComboCOM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboCOM.SelectedIndex != -1)
            {
                // Stores the whole item text, tab and suffix included, whereas the drop-down
                // handler opens only the part before the tab.
                settingClass.COMName.Object = comboCOM.SelectedItem.ToString();
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            settingClass.SaveFile(); //儲存
        }

        private void EnPlugInDetect_Checked(object sender, RoutedEventArgs e)
        {
            settingClass.EnPlugInDectect.Object = EnPlugInDetect.IsChecked;
            System.Windows.MessageBox.Show(settingClass.EnPlugInDectect.Object.ToString());
        }

      

        #endregion
        #endregion

        /// <summary>
        /// Runs each time the panel loads. It fills the port and language lists again from
        /// settingClass and reprints the status text for the current connectState.
        /// </summary>
        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            {
                //ComboCOM  
                comboCOM.ItemsSource = settingClass._COMList.GetObservableList();
                comboCOM.SelectedItem = settingClass.COMName.Object;

                ////語言
                LanguageBox.ItemsSource = settingClass.ObservableLanguageList;
                LanguageBox.SelectedIndex = settingClass.SelectedLanguage;

                switch (connectState)
                {
                    case COMConnectState.Connected:
                        Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_Connected.Object;
                        break;

                    case COMConnectState.ConnectFail:
                        Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_ConnectFail.Object;
                        break;
                    case COMConnectState.SelectCOM:
                        Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_SelectCOM.Object;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Saves only when an item is selected. An index of -1 leaves the stored period unchanged.
        /// </summary>
        private void PeriodBox_DropDownClosed(object sender, EventArgs e)
        {
            if (PeriodBox.SelectedIndex != -1)
            {
                settingClass.RecordPeriodIndex = PeriodBox.SelectedIndex;

           

                settingClass.SaveFile();
            }
        }

        //編輯Record Location
        private void CustomButton_Click(object sender, RoutedEventArgs e)
        {
            var fbd = new FolderBrowserDialog();
            // If the dialog is cancelled, nothing changes. Otherwise the stored location, the text
            // box and the file are updated together.
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                settingClass.RecordLocation = fbd.SelectedPath;
                RecordLocationTextBox.Text = fbd.SelectedPath;
                settingClass.SaveFile();
            }
        }

        //default 按鈕
        private void CustomButton_Click_1(object sender, RoutedEventArgs e)
        {
            // The stored default is "Record", a path relative to the working directory, while the
            // text box shows it with a trailing backslash.
            settingClass.RecordLocation = "Record";
            RecordLocationTextBox.Text = "Record\\";

            settingClass.RecordPeriodIndex = 0;
            PeriodBox.SelectedIndex = 0;

            // SelectedLanguage is cleared to -1 before loading. If the default pack fails to open,
            // it stays -1 and is still saved by the final SaveFile call.
            settingClass.SelectedLanguage = -1;
            // The path of the default pack is found by taking the name at DefaultLanguage in
            // LanguageList and looking it up under the "Language" section of parafile.
            if (settingClass.language.OpenFile((string)settingClass.parafile["Language"][settingClass.LanguageList.ElementAt(settingClass.DefaultLanguage)].Value) == true)
            {
              
                OnLanguageChangeExeption();
                LanguageBox.SelectedIndex = settingClass.DefaultLanguage;
                settingClass.SelectedLanguage = settingClass.DefaultLanguage;

                settingClass.SaveFile();

                switch (connectState)
                {
                    case COMConnectState.Connected:
                        Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_Connected.Object;
                        break;

                    case COMConnectState.ConnectFail:
                        Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_ConnectFail.Object;
                        break;
                    case COMConnectState.SelectCOM:
                        Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_SelectCOM.Object;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Fail To open Language Pack");
            }
            // Saves the reset location and period even when the language pack could not be opened.
            settingClass.SaveFile();
        }

        #region ComboBox LanguageBox

        private void LanguageBox_DropDownClosed(object sender, EventArgs e)
        {
            if (LanguageBox.SelectedIndex != -1)
            {       
                // The text of the selected item is the key under the "Language" section of
                // parafile, and its value is the path of the pack file.
                string key = LanguageBox.SelectedItem.ToString();
                string path = (string)this.settingClass.parafile["Language"][key].Value;
                if (settingClass.language.OpenFile(path) == true)
                {
                    OnLanguageChangeExeption();
                    // The index is stored only after the pack loads, so a failed load keeps the
                    // previously stored index.
                    settingClass.SelectedLanguage = LanguageBox.SelectedIndex;

                    switch (connectState)
                    {
                        case COMConnectState.Connected:
                            Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_Connected.Object;
                            break;

                        case COMConnectState.ConnectFail:
                            Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_ConnectFail.Object;
                            break;
                        case COMConnectState.SelectCOM:
                            Com_VerifyText.Text = settingClass.language.Setting_COMVerifyText_SelectCOM.Object;
                            break;
                        default:
                            break;
                    }
                    settingClass.SaveFile();
                }
                else
                {
                    System.Windows.MessageBox.Show("Fail To open Language Pack");
                }
            }
        }

        #endregion
        #region Openfolder locationButton

        private void OpenFileLocationButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The popup is shown only while the pointer is over the button.
            OpenFileLocationPopUp.IsOpen = true;
        }

        private void OpenFileLocationButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            OpenFileLocationPopUp.IsOpen = false;
        }
        private void OpenFileLocationButton_Click(object sender, RoutedEventArgs e)
        {        
            using Process OpenFileLocationExplorer = new Process();       
            // Uses the path in the text box, not settingClass.RecordLocation. A relative path such
            // as "Record\" is checked against the working directory.
            try 
            {
                string Location = RecordLocationTextBox.Text;
                if(System.IO.Directory.Exists(Location))
                {
                    // The folder path is started as the process file name. Any exception from
                    // Start shows the same message as a missing folder.
                    OpenFileLocationExplorer.StartInfo.FileName = @Location;
                    OpenFileLocationExplorer.Start();
                }else
                {
                    System.Windows.MessageBox.Show("the Location you selected is not Existed!!");
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("the Location you selected is not Existed!!");
            }
        }
        #endregion
    }
}
