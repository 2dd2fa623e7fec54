/*
 * Holds every UI text of the program as a bindable string, starting with English defaults from the
 * field initializers, and can load replacements from a sectioned language file or write the
 * defaults out as a new one. A constructor makes sure the Language folder exists. It then either
 * loads the file through OpenFile or creates it with CreateFile. OpenFile copies each key into its
 * field, and the Object setter raises PropertyChanged, so bound controls update at once. If any
 * read fails, InitialSetting puts every field back to English. Adding a text means editing four
 * places with matching names: the field, InitialSetting, CreateFile and OpenFile.
 */
using System;
using System.IO;
using MVVMGUITest.MVVM.Models;

namespace MVVMGUITest.MVVM.Models
{
    public class LanguageClass
    {
        /// <summary>
        /// Shared by all methods: CreateFile fills and saves it, and OpenFile reads from it. Its
        /// constructor name is the file that the parameterless constructor falls back to.
        /// </summary>
        private Files.PFile file = new ("Language/eng.sub");
        /// <summary>
        /// Loads the named language file if it opens, otherwise writes the English defaults under
        /// that name, so the next start can find it.
        /// </summary>
        public LanguageClass(string FileName)
        {
            // The folder is created first because the default path lies inside it, relative to the
            // current working directory.
            if (!Directory.Exists("Language"))
            {
                Directory.CreateDirectory("Language");
            }

            // A successful open here is followed by a second open inside OpenFile, which also
            // copies the values into the fields.
            if (file.OpenFile(FileName) == true)
            {
                OpenFile(FileName);
            }
            else
            {
                // The field initializers have already set the English texts, so only the file
                // needs writing. The fields themselves are left unchanged.
                CreateFile(FileName);
            }

        }
        /// <summary>
        /// Uses the PFile's own default name, reported by file.FileName. A failed load is reported
        /// to the user instead of being silent.
        /// </summary>
        public LanguageClass()
        {
            if (!Directory.Exists("Language"))
            {
                Directory.CreateDirectory("Language");
            }

            // The no-argument OpenFile of PFile is used here, unlike the named overload in the
            // other constructor.
            if (file.OpenFile() == true)
            {
                // OpenFile returns false when the file cannot be reopened or a key read throws. In
                // both cases the fields end up with the English defaults.
                if(OpenFile(file.FileName) == false)
                {
                    System.Windows.MessageBox.Show("Fail To Load Selected Language Pack");
                }
            }
            else
            {
                // When the file cannot be opened, the defaults are saved under the same name the
                // open attempt used.
                CreateFile(file.FileName);
            }

        }

        #region Setting
        /// <summary>
        /// Each field is created with its English text, so the UI has words before any file is
        /// read. Section names and key names in the file differ from these field names, for example
        /// Setting_SubTitle_Connection is stored as Setting/Connection.
        /// </summary>
        public BindingObject<string> Setting_MainTitle = new("Setting");
        public BindingObject<string> Setting_SubTitle_Connection = new("Connection");
        public BindingObject<string> Setting_SubTitle_DataRecord = new("Data Record");
        public BindingObject<string> Setting_SubTitle_Display = new("Display");
        public BindingObject<string> Setting_label_Period = new("Period");
        public BindingObject<string> Setting_label_RecordLocation = new("Record Location");
        public BindingObject<string> Setting_label_Language = new("Language");
        public BindingObject<string> Setting_button_Edit = new("Edit");
        public BindingObject<string> Setting_button_default = new("default");
        public BindingObject<string> Setting_COMVerifyText_Connected = new ("Connected");
        public BindingObject<string> Setting_COMVerifyText_ConnectFail = new ("Connect Fail!!");
        public BindingObject<string> Setting_COMVerifyText_SelectCOM = new ("Please Select COM");
        public BindingObject<string> Setting_OpenFolderPopup = new BindingObject<string>("Open File Location.");

        #endregion

        #region Modbus
        /// <summary>
        /// Texts for the Modbus view, stored in the file section "Modbus".
        /// </summary>
        public BindingObject<string> Modbus_label_Podcast = new ("Podcast");
        public BindingObject<string> Modbus_label_Scan = new ("Scan");
        public BindingObject<string> Modbus_label_Address = new ("Address");
        public BindingObject<string> Modbus_label_Measurement = new ("Measurement");
        public BindingObject<string> Modbus_label_Display = new ("Display");
        public BindingObject<string> Modbus_button_Rescan = new ("ReScan");
        public BindingObject<string> Modbus_button_FactoryReset = new ("FactoryReset");
        public BindingObject<string> Modbus_Label_ChangeTo = new ("Change To :");

        /// <summary>
        /// Measurement controls. OpenFile reads them from the Modbus keys Zeroing, AC, DC and
        /// Temperature.
        /// </summary>
        public BindingObject<string> Modbus_button_Zeroing = new ("Zeroing");
        public BindingObject<string> Modbus_button_AC = new ("AC");
        public BindingObject<string> Modbus_button_DC = new ("DC");
        public BindingObject<string> Modbus_button_Temperature = new ("Temperature");

        /// <summary>
        /// Hover texts for the Modbus buttons. Their keys end in "_Popup", apart from
        /// ChangeToPopUp, which is stored as ChangeTo_Popup.
        /// </summary>
        public BindingObject<string> Modbus_button_Rescan_Popup = new(" Find Valid Sensor From (02H) to (14H) Address");
        public BindingObject<string> Modbus_button_FactoryReset_Popup = new("Reset All Sensor to Factory Address(01H)");
        public BindingObject<string> Modbus_button_Zeroing_Popup = new("Reset Sensor Current.");
        public BindingObject<string> Modbus_button_AC_Popup = new("Set Measure Mode To AC.");
        public BindingObject<string> Modbus_button_DC_Popup = new("Set Measure Mode To DC.");
        public BindingObject<string> Modbus_button_Temperature_Popup = new ("Enable Temperature Measurement.");
        public BindingObject<string> Modbus_button_ChangeToPopUp = new ("Change Sensor's Address.");


        /// <summary>
        /// Texts of the sensor setup guide. The file keys put "Guide" after the step name, for
        /// example RemoveGuide_MainTitle.
        /// </summary>
        public BindingObject<string> Modbus_Guide_NextButton_sub1 = new BindingObject<string>("Next");
        public BindingObject<string> Modbus_Guide_NextButton_sub2 = new BindingObject<string>("Finish");
        public BindingObject<string> Modbus_Guide_Remove_MainTitle = new BindingObject<string>("Please Remove All the Sensor");
        public BindingObject<string> Modbus_Guide_Remove_SubTitle = new BindingObject<string>("To prevent Errors of Communication Conflict");
        public BindingObject<string> Modbus_Guide_PlugIn_MainTitle = new BindingObject<string>("Plug In Sensor One by One");
        public BindingObject<string> Modbus_Guide_PlugIn_SubTitle = new BindingObject<string>("wait until program finished detection before plug in a new Sensor");
        public BindingObject<string> Modbus_Guide_PlugIn_Caution = new BindingObject<string>("Caution!! Plug In Sensor's Address need to be 01H");

        /// <summary>
        /// Confirmation text read from key MessageBox_FactoryReset.
        /// </summary>
        public BindingObject<string> Modbus_MessageBox_FactoryReset = new BindingObject<string>("Factory Reset will Reset all the Sensor's to Address 01H, Please Confirm to do this.");

        #endregion

        #region ATCommand

        /// <summary>
        /// Sections ATCommand and Continuous each hold only the keys MainTitle and Reset.
        /// </summary>
        public BindingObject<string> ATCommand_MainTitle = new ("AT Command");
        public BindingObject<string> ATCommand_button_Reset = new ("Reset");

        #endregion

        #region Continuous

        public BindingObject<string> Continuous_MainTitle = new ("Continuous");
        public BindingObject<string> Continuous_button_Reset = new ("Reset");

        #endregion

        #region MainWindow

        /// <summary>
        /// Main window texts. Some of their keys keep the "MainWindow_" prefix inside the
        /// "MainWindow" section, for example MainWindow_COMDectection_button_Skip.
        /// </summary>
        public BindingObject<string> MainWindow_MainTitle = new ("Terminal");
        public BindingObject<string> MainWindow_button_Continuous = new ("Continuous");
        public BindingObject<string> MainWindow_button_ATCommand = new ("AT Command");
        public BindingObject<string> MainWindow_button_Modbus = new BindingObject<string>("Modbus RTU");
        public BindingObject<string> MainWindow_button_Setting = new ("Setting");
        public BindingObject<string> MainWindow_button_Web = new ("Web");
        public BindingObject<string> MainWindow_button_Guide = new BindingObject<string>("Guide");
        public BindingObject<string> MainWindow_MessageBox_COMErr_Title = new ("Error");
        /// <summary>
        /// The file key for this field is MessageBox_COMERR_Discription, with COMERR in capitals.
        /// </summary>
        public BindingObject<string> MainWindow_MessageBox_COMErr_Discription = new BindingObject<string>("COM Port connection Faliure, Press OK to ReScan.");
        public BindingObject<string> MainWindow_COMDectection_MainTitle = new ("COM Detecting");
        public BindingObject<string> MainWindow_COMDectection_FailDiscription = new BindingObject<string>("can't detected any sensor.");
        public BindingObject<string> MainWindow_COMDectection_button_Retry = new ("Retry");
        public BindingObject<string> MainWindow_COMDectection_button_Skip = new ("Skip");

        #endregion

        /// <summary>
        /// Writes the built-in English text back into every field through Object, so bound controls
        /// refresh. OpenFile calls it to undo a partial load.
        /// </summary>
        public void InitialSetting()
        {
            #region Setting
            // Each assignment raises PropertyChanged, even when the text is already the same.
            Setting_MainTitle.Object= ("Setting");
            Setting_SubTitle_Connection.Object=("Connection");
            Setting_SubTitle_DataRecord.Object=("Data Record");
            Setting_SubTitle_Display.Object=("Display");
            Setting_label_Period.Object=("Period");
            Setting_label_RecordLocation.Object=("Record Location");
            Setting_label_Language.Object=("Language");
            Setting_button_Edit.Object=("Edit");
            Setting_button_default.Object = ("default");
            Setting_COMVerifyText_Connected.Object = "Connected";
            Setting_COMVerifyText_ConnectFail.Object = "Connect Fail!!";
            Setting_COMVerifyText_SelectCOM.Object = "Please Select COM";
            Setting_OpenFolderPopup.Object = "Open File Location.";
            #endregion

            #region Modbus
            Modbus_label_Podcast.Object=("Podcast");
            Modbus_label_Scan.Object=("Scan");
            Modbus_label_Address.Object=("Address");
            Modbus_label_Measurement.Object=("Measurement");
            Modbus_label_Display.Object=("Display");
            Modbus_button_Rescan.Object=("ReScan");
            Modbus_button_FactoryReset.Object=("FactoryReset");
            Modbus_Label_ChangeTo.Object = ("Change To :");

            Modbus_button_Zeroing.Object = ("Zeroing");
            Modbus_button_AC.Object = ("AC");
            Modbus_button_DC.Object = ("DC");
            Modbus_button_Temperature.Object = ("Temperature");

            // The leading space matches the field initializer. CreateFile writes this text without
            // it.
            Modbus_button_Rescan_Popup.Object = (" Find Valid Sensor From (02H) to (14H) Address");
            Modbus_button_FactoryReset_Popup.Object = ("Reset All Sensor to Factory Address(01H)");
            Modbus_button_Zeroing_Popup.Object = ("Reset Sensor Current.");
            Modbus_button_AC_Popup.Object = ("Set Measure Mode To AC.");
            Modbus_button_DC_Popup.Object = ("Set Measure Mode To DC.");
            Modbus_button_Temperature_Popup.Object = "Enable Temperature Measurement.";
            Modbus_button_ChangeToPopUp.Object = "Change Sensor's Address.";

            Modbus_Guide_NextButton_sub1.Object=("Next");
            Modbus_Guide_NextButton_sub2.Object=("Finish");
            Modbus_Guide_Remove_MainTitle.Object=("Please Remove All the Sensor");
            Modbus_Guide_Remove_SubTitle.Object=("To prevent Errors of Communication Conflict");
            Modbus_Guide_PlugIn_MainTitle.Object=("Plug In Sensor One by One");
            Modbus_Guide_PlugIn_SubTitle.Object=("wait until program finished detection before plug in a new Sensor");
            Modbus_Guide_PlugIn_Caution.Object=("Caution!! Plug In Sensor's Address need to be 01H");

            Modbus_MessageBox_FactoryReset.Object = ("Factory Reset will Reset all the Sensor's to Address 01H, Please Confirm to do this.");
            #endregion

            #region AT Command
            ATCommand_MainTitle.Object=("AT Command");
            ATCommand_button_Reset.Object=("Reset");
            #endregion

            #region Continuous
            Continuous_MainTitle.Object=("Continuous");
            Continuous_button_Reset.Object=("Reset");
            #endregion

            #region MainWindow
            MainWindow_MainTitle.Object=("Terminal");
            MainWindow_button_Continuous.Object=("Continuous");
            MainWindow_button_ATCommand.Object=("AT Command");
            MainWindow_button_Modbus.Object = ("Modbus RTU");
            MainWindow_button_Setting.Object=("Setting");
            MainWindow_button_Web.Object=("Web");
            MainWindow_button_Guide.Object = ("Guide");
            MainWindow_MessageBox_COMErr_Title.Object=("Error");
            MainWindow_MessageBox_COMErr_Discription.Object=("COM Port connection Faliure, Press OK to ReScan.");
            MainWindow_COMDectection_MainTitle.Object=("COM Detecting");
            MainWindow_COMDectection_FailDiscription.Object=("can't detected any Sensor.");
            MainWindow_COMDectection_button_Retry.Object=("Retry");
            MainWindow_COMDectection_button_Skip.Object=("Skip");
            #endregion
        }

        /// <summary>
        /// Adds five sections with their English texts to the shared PFile, then saves it under
        /// FileName. The key strings here must match the ones OpenFile reads, or a later load
        /// throws and falls back to English.
        /// </summary>
        public void CreateFile(string FileName)
        {
            #region Setting
            // Each section is registered with AddList before the indexer file["Setting"] adds data
            // to it.
            file.AddList("Setting");
            file["Setting"].AddData("MainTitle", "Setting");
            file["Setting"].AddData("Connection", "Connection");
            file["Setting"].AddData("DataRecord", "Data Record");
            file["Setting"].AddData("Display", "Display");
            file["Setting"].AddData("Period", "Period");
            file["Setting"].AddData("RecordLocation", "Record Location");
            file["Setting"].AddData("Language", "Language");
            file["Setting"].AddData("Edit", "Edit");
            file["Setting"].AddData("default", "default");
            file["Setting"].AddData("COMVerifyText_Connected" , "Connected");
            file["Setting"].AddData("COMVerifyText_ConnectFail", "Connect Fail!!");
            file["Setting"].AddData("COMVerifyText_SelectCOM", "Please Select COM");
            file["Setting"].AddData("OpenFolderPopup", "Open File Location.");
            #endregion

            #region Modbus
            file.AddList("Modbus");
            file["Modbus"].AddData("Podcast", "Podcast");
            file["Modbus"].AddData("Scan", "Scan");
            file["Modbus"].AddData("Address", "Address");
            file["Modbus"].AddData("Measurement", "Measurement");
            file["Modbus"].AddData("Display", "Display");
            file["Modbus"].AddData("ReScan", "ReScan");
            file["Modbus"].AddData("FactoryReset", "FactoryReset");
            file["Modbus"].AddData("Zeroing", "Zeroing");
            file["Modbus"].AddData("AC", "AC");
            file["Modbus"].AddData("DC", "DC");
            file["Modbus"].AddData("Temperature", "Temperature");
            file["Modbus"].AddData("ChangeTo", "Change To :");

            // Rescan_Popup is saved without the leading space that the field's own default text
            // has.
            file["Modbus"].AddData("Rescan_Popup", "Find Valid Sensor From (02H) to (14H) Address");
            file["Modbus"].AddData("FactoryReset_Popup", "Reset All Sensor to Factory Address(01H)");
            file["Modbus"].AddData("Zeroing_Popup", "Reset Sensor Current.");
            file["Modbus"].AddData("AC_Popup", "Set Measure Mode To AC.");
            file["Modbus"].AddData("DC_Popup", "Set Measure Mode To DC.");
            file["Modbus"].AddData("Temperature_Popup", "Enable Temperature Measurement.");
            file["Modbus"].AddData("ChangeTo_Popup", "Change Sensor's Address.");

            file["Modbus"].AddData("NextButton_sub1", "Next");
            file["Modbus"].AddData("NextButton_sub2", "Finish");
            file["Modbus"].AddData("RemoveGuide_MainTitle", "Please Remove All the Sensor");
            file["Modbus"].AddData("RemoveGuide_SubTitle", "To prevent Errors of Communication Conflict");
            file["Modbus"].AddData("PlugInGuide_MainTitle", "Plug In Sensor One by One");
            file["Modbus"].AddData("PlugInGuide_SubTitle", "wait until program finished detection before plug in a new Sensor");
            file["Modbus"].AddData("PlugInGuide_Caution", "Caution!! Plug In Sensor's Address need to be 01H");

            file["Modbus"].AddData("MessageBox_FactoryReset", "Factory Reset will Reset all the Sensor's to Address 01H, Please Confirm to do this.");
            #endregion

            // The ATCommand and Continuous sections have no region markers but follow the same
            // AddList-then-AddData pattern.
            file.AddList("ATCommand");
            file["ATCommand"].AddData("MainTitle", "AT Command");
            file["ATCommand"].AddData("Reset", "Reset");

            file.AddList("Continuous");
            file["Continuous"].AddData("MainTitle", "Continuous");
            file["Continuous"].AddData("Reset", "Reset");

            #region MainWindow
            file.AddList("MainWindow");
            file["MainWindow"].AddData("MainTitle", "Terminal");
            file["MainWindow"].AddData("button_Continuous", "Continuous");
            file["MainWindow"].AddData("button_ATCommand", "AT Command");
            file["MainWindow"].AddData("button_Modbus", "Modbus RTU");
            file["MainWindow"].AddData("button_Setting", "Setting");
            file["MainWindow"].AddData("button_Web", "Web");
            file["MainWindow"].AddData("button_Guide", "Guide");
            file["MainWindow"].AddData("MessageBox_COMERR_Title", "Error");
            file["MainWindow"].AddData("MessageBox_COMERR_Discription", "COM Port connection Faliure, Press OK to ReScan.");
            file["MainWindow"].AddData("COMDectection_MainTitle", "COM Detecting");
            // These three keys repeat the MainWindow_ prefix. OpenFile reads them with the same
            // spelling.
            file["MainWindow"].AddData("MainWindow_COMDectection_FailDiscription", "can't detected any Sensor.");
            file["MainWindow"].AddData("MainWindow_COMDectection_button_Retry", "Retry");
            file["MainWindow"].AddData("MainWindow_COMDectection_button_Skip", "Skip");
            #endregion

            // Everything is built in memory first, and this single SaveFile call writes it.
            file.SaveFile(FileName);
        }

        /// <summary>
        /// Returns true only when the file opens and every key read and cast succeeds. If the file
        /// does not open, it returns false and leaves the fields untouched.
        /// </summary>
        public bool OpenFile(string FileName)
        {
            if (file.OpenFile(FileName) == true)
            {
                // The reads are not atomic. For example, if the Modbus key Zeroing is missing and
                // its lookup throws, the Setting texts have already come from the file, so the
                // catch resets all fields to English.
                try
                {
                    #region Setting
                    // The cast to string throws InvalidCastException when a Value holds a
                    // non-string object, and this also ends in the catch.
                    Setting_MainTitle.Object=(string)file["Setting"]["MainTitle"].Value;
                    Setting_SubTitle_Connection.Object=(string)file["Setting"]["Connection"].Value;
                    Setting_SubTitle_DataRecord.Object=(string)file["Setting"]["DataRecord"].Value;
                    Setting_SubTitle_Display.Object=(string)file["Setting"]["Display"].Value;
                    Setting_label_Period.Object=(string)file["Setting"]["Period"].Value;
                    Setting_label_RecordLocation.Object=(string)file["Setting"]["RecordLocation"].Value;
                    Setting_label_Language.Object=(string)file["Setting"]["Language"].Value;
                    Setting_button_Edit.Object=(string)file["Setting"]["Edit"].Value;
                    Setting_button_default.Object = (string)file["Setting"]["default"].Value;
                    Setting_COMVerifyText_Connected.Object = (string)file["Setting"]["COMVerifyText_Connected"].Value;
                    Setting_COMVerifyText_ConnectFail.Object = (string)file["Setting"]["COMVerifyText_ConnectFail"].Value;
                    Setting_COMVerifyText_SelectCOM.Object = (string)file["Setting"]["COMVerifyText_SelectCOM"].Value;
                    Setting_OpenFolderPopup.Object = (string)file["Setting"]["OpenFolderPopup"].Value;
                    #endregion

                    #region Modbus
                    Modbus_label_Podcast.Object=(string)file["Modbus"]["Podcast"].Value;
                    Modbus_label_Scan.Object=(string)file["Modbus"]["Scan"].Value;
                    Modbus_label_Address.Object=(string)file["Modbus"]["Address"].Value;
                    Modbus_label_Measurement.Object=(string)file["Modbus"]["Measurement"].Value;
                    Modbus_label_Display.Object=(string)file["Modbus"]["Display"].Value;
                    Modbus_button_Rescan.Object=(string)file["Modbus"]["ReScan"].Value;
                    Modbus_button_FactoryReset.Object=(string)file["Modbus"]["FactoryReset"].Value;
                    Modbus_button_Zeroing.Object=(string)file["Modbus"]["Zeroing"].Value;
                    Modbus_button_AC.Object=(string)file["Modbus"]["AC"].Value;
                    Modbus_button_DC.Object=(string)file["Modbus"]["DC"].Value;
                    Modbus_button_Temperature.Object = (string)file["Modbus"]["Temperature"].Value;
                    Modbus_Label_ChangeTo.Object = (string)file["Modbus"]["ChangeTo"].Value;

                    Modbus_button_Rescan_Popup.Object = (string)file["Modbus"]["Rescan_Popup"].Value;
                    Modbus_button_FactoryReset_Popup.Object = (string)file["Modbus"]["FactoryReset_Popup"].Value;
                    Modbus_button_Zeroing_Popup.Object = (string)file["Modbus"]["Zeroing_Popup"].Value;
                    Modbus_button_AC_Popup.Object = (string)file["Modbus"]["AC_Popup"].Value;
                    Modbus_button_DC_Popup.Object = (string)file["Modbus"]["DC_Popup"].Value;
                    Modbus_button_Temperature_Popup.Object = (string)file["Modbus"]["Temperature_Popup"].Value;
                    Modbus_button_ChangeToPopUp.Object = (string)file["Modbus"]["ChangeTo_Popup"].Value;

                    Modbus_Guide_NextButton_sub1.Object=(string)file["Modbus"]["NextButton_sub1"].Value;
                    Modbus_Guide_NextButton_sub2.Object=(string)file["Modbus"]["NextButton_sub2"].Value;
                    Modbus_Guide_Remove_MainTitle.Object=(string)file["Modbus"]["RemoveGuide_MainTitle"].Value;
                    Modbus_Guide_Remove_SubTitle.Object=(string)file["Modbus"]["RemoveGuide_SubTitle"].Value;
                    Modbus_Guide_PlugIn_MainTitle.Object=(string)file["Modbus"]["PlugInGuide_MainTitle"].Value;
                    Modbus_Guide_PlugIn_SubTitle.Object=(string)file["Modbus"]["PlugInGuide_SubTitle"].Value;
                    Modbus_Guide_PlugIn_Caution.Object=(string)file["Modbus"]["PlugInGuide_Caution"].Value;

                    Modbus_MessageBox_FactoryReset.Object=(string)file["Modbus"]["MessageBox_FactoryReset"].Value;
                    #endregion

                    #region ATCommand
                    ATCommand_MainTitle.Object=(string)file["ATCommand"]["MainTitle"].Value;
                    ATCommand_button_Reset.Object=(string)file["ATCommand"]["Reset"].Value;
                    #endregion

                    #region Continuous
                    Continuous_MainTitle.Object=(string)file["Continuous"]["MainTitle"].Value;
                    Continuous_button_Reset.Object=(string)file["Continuous"]["Reset"].Value;
                    #endregion

                    #region MainWindow
                    MainWindow_MainTitle.Object=(string)file["MainWindow"]["MainTitle"].Value;
                    MainWindow_button_Continuous.Object=(string)file["MainWindow"]["button_Continuous"].Value;
                    MainWindow_button_ATCommand.Object=(string)file["MainWindow"]["button_ATCommand"].Value;
                    MainWindow_button_Modbus.Object=(string)file["MainWindow"]["button_Modbus"].Value;
                    MainWindow_button_Setting.Object=(string)file["MainWindow"]["button_Setting"].Value;
                    MainWindow_button_Web.Object=(string)file["MainWindow"]["button_Web"].Value;
                    MainWindow_button_Guide.Object=(string)file["MainWindow"]["button_Guide"].Value;
                    MainWindow_MessageBox_COMErr_Title.Object=(string)file["MainWindow"]["MessageBox_COMERR_Title"].Value;
                    MainWindow_MessageBox_COMErr_Discription.Object=(string)file["MainWindow"]["MessageBox_COMERR_Discription"].Value;
                    // The order of reads does not matter, because each field is assigned
                    // independently.
                    MainWindow_COMDectection_button_Skip.Object=(string)file["MainWindow"]["MainWindow_COMDectection_button_Skip"].Value;
                    MainWindow_COMDectection_button_Retry.Object=(string)file["MainWindow"]["MainWindow_COMDectection_button_Retry"].Value;
                    MainWindow_COMDectection_FailDiscription.Object=(string)file["MainWindow"]["MainWindow_COMDectection_FailDiscription"].Value;
                    MainWindow_COMDectection_MainTitle.Object=(string)file["MainWindow"]["COMDectection_MainTitle"].Value;
                    #endregion
                }
                catch (Exception)
                {
                    // Restoring the defaults keeps the UI consistent instead of showing a mix of
                    // file and English texts.
                    InitialSetting();
                    return false;
                }
                return true;
            }
            // Reached when the PFile cannot open FileName. No field has changed at this point.
            return false;
        }
    }
}
