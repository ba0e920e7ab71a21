/*
 * Runs a setup window for a reader device reached through the native hc_icrf32.dll functions: it
 * opens and closes the device, reads and writes a 16-byte configuration block at EEPROM offset 0,
 * and lets the user edit that block through controls. Each change handler writes its part of the
 * block into the shared btConfiguration array and, unless isRead is set, refreshes the hex preview
 * in tbSettingData. A read fills the controls from the device block, with isRead set so the
 * handlers fired by that fill leave the preview alone, then copies the block into btConfiguration;
 * Control_GotFocus clears isRead once the user enters a control. A write sends btConfiguration as
 * the handlers left it, and the language field picks Chinese or English status text.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Threading;

namespace torveVio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Entry points of the native library named by dllPath. In this window a return of 0 from
        /// srd_ver, srd_eeprom and swr_eeprom is taken as success, and the handle from hc_init
        /// counts as open only when it is greater than zero.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "hc_init")]
        public extern static IntPtr hc_init(Int16 port, uint baud);
        [DllImport(dllPath, EntryPoint = "hc_exit")]
        public extern static Int16 hc_exit(IntPtr icdev);
        [DllImport(dllPath, EntryPoint = "srd_ver")]
        public extern static Int16 srd_ver(IntPtr icdev, Int16 len, byte[] data_buffer);
        [DllImport(dllPath, EntryPoint = "dv_beep")]
        public extern static Int16 dv_beep(IntPtr icdev, Int16 time);
        [DllImport(dllPath, EntryPoint = "swr_eeprom")]
        public extern static Int16 swr_eeprom(IntPtr icdev, Int16 offset, Int16 len, byte[] data_buffer);
        [DllImport(dllPath, EntryPoint = "srd_eeprom")]
        public extern static Int16 srd_eeprom(IntPtr icdev, Int16 offset, Int16 len, byte[] data_buffer);
        [DllImport(dllPath, EntryPoint = "asc_hex")]
        public extern static Int16 asc_hex(string asc, byte[] hex, int pair_len);
        [DllImport(dllPath, EntryPoint = "hex_asc")]
        public extern static Int16 hex_asc(byte[] hex, StringBuilder asc, int length);

        public const string dllPath = "hc_icrf32.dll";

        /// <summary>
        /// 十六进制字符串转byte数组.
        /// </summary>
        /// <param name="Data">十六进制字符串</param>
        /// <returns>byte数组</returns>
        public static byte[] HexStringToBin(string Data)
        {
            // An odd length can't split into byte pairs, so null is returned; an empty string
            // passes and yields an empty array.
            if (Data.Length % 2 != 0)
                return null;

            int i = 0;
            byte[] hexbyte = new byte[Data.Length / 2];

            // Each pass converts the first two characters as base 16 and cuts them off, so "A1FF"
            // gives 0xA1 and then 0xFF.
            while (Data.Length > 0)
            {
                try
                {
                    hexbyte[i] = Convert.ToByte(Data.Substring(0, 2), 16);
                }
                catch (Exception)
                {
                    // Any pair that isn't valid hex makes the whole result null, not a partial
                    // array; callers test for null and clear the box.
                    return null;
                }

                Data = Data.Substring(2, Data.Length - 2);
                i++;
            }
            return hexbyte;
        }

        /// <summary>
        /// byte数组转字符串
        /// </summary>
        public static string BinToHexString(byte[] DataHex, int len)
        {
            string str = "";
            // Writes two uppercase hex digits per byte for the first len bytes, so {0x0A, 0xFF}
            // with len 2 gives "0AFF"; len must not exceed the array length.
            for (int i = 0; i < len; i++)
                str += DataHex[i].ToString("X2");
            return str;
        }

        /// <summary>
        /// Base output-mode code chosen by rbFormat_Checked, before any reverse-output offset is
        /// added; it keeps its last value when no format button is checked.
        /// </summary>
        byte outTypeInt;
        /// <summary>
        /// Native device handle; IntPtr.Zero means no device is open.
        /// </summary>
        IntPtr icdev = IntPtr.Zero;
        /// <summary>
        /// Image of the 16-byte block: bytes 0 and 1 are header bytes a read must match, 2 sector,
        /// 3 block, 4 output mode, 5 and 6 characters added before and after the data, 7 suffix
        /// code, 8 length mode in the top two bits with a length in the low six, and 10 to 15 the
        /// key (10 to 12 for the Pin). Only a read changes byte 9.
        /// </summary>
        byte[] btConfiguration = new byte[16];
        /// <summary>
        /// True from a read until a control gets focus; while true, handlers update btConfiguration
        /// but not tbSettingData.
        /// </summary>
        bool isRead;
        int language;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A background thread refreshes the clock once a second; Dispatcher.Invoke is needed
            // because textblockTime belongs to the UI thread, and IsBackground lets the process
            // exit although the loop never ends.
            new Thread(() =>
            {
                while (true)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        textblockTime.Text = DateTime.Now.ToString();
                    }));
                    Thread.Sleep(1000);
                }
            })
            { IsBackground = true }.Start();

            // The header bytes are set here because a read refuses a block without them, and a
            // write sends btConfiguration as it stands.
            btConfiguration[0] = 0xe8;
            btConfiguration[1] = 0x02;
            // Setting these defaults runs the controls' change handlers, which fill bytes 7, 2, 3
            // and 10 to 15; checking rbChinese then sets the texts and rebuilds the suffix list.
            cbSuffix.SelectedIndex = 0;
            txtSector.Text = "1";
            txtBlock.Text = "0";
            txtPassword.Text = "FFFFFFFFFFFF";
            rbChinese.IsChecked = true;
        }

        /// <summary>
        /// 界面设置为中文.
        /// </summary>
        private void rbChinese_Checked(object sender, RoutedEventArgs e)
        {
            // language 0 selects Chinese messages and language 1 selects English ones; every status
            // message checks it.
            language = 0;
            // The sector, CPU and ID tabs are shown in Chinese mode only; rbEnglish_Checked hides
            // them.
            tiSector.Visibility = Visibility.Visible;
            tiNCpuNumber.Visibility = Visibility.Visible;
            tiId.Visibility = Visibility.Visible;
            this.Title = "只读设备设置程序";
            tbTestArea.Text = "读卡测试区";

            tbDecimalTenFour.Text = "10位十进制（后4字节UID）";
            tbDecimalEightThree.Text = "8位十进制（后3字节UID）";
            tbDecimal00EightThree.Text = "00 + 8位十进制（后3字节UID）";
            tbDecimalEightFourRemove.Text = "8位十进制（后4字节UID，去掉高2位）";
            tbDecimalSeventeen.Text = "17位十进制（7字节UID，4字节UID前加0）";

            tbHexadecimalEightFour.Text = "8位十六进制（后4字节UID）";
            tbHexadecimalSixThree.Text = "6位十六进制（后3字节UID）";
            tbHexadecimal00SixThree.Text = "00 + 6位十六进制（后3字节UID）";
            tbHexadecimalFourteenSeven.Text = "14位十六进制（7字节UID，4字节UID前部补0)";

            rbNormalCode.Content = "正码输出";
            rbFanMa.Content = "反码输出";

            tbBeforeAdd.Text = "数据前加: ";
            tbAfterAdd.Text = "数据后加: ";
            tbSuffix.Text = "输出后缀: ";
            tbData.Text = "配置数据: ";

            btnConnectDevice.Content = "连接设备";
            btnDisConnectDevice.Content = "断开设备";
            btnReadSetting.Content = "读配置";
            btnWriteSetting.Content = "设置";

            // Clearing the items drops the selection, so it is set again. Both language lists keep
            // the same order because cbSuffix_SelectionChanged maps indexes, not text, to suffix
            // codes.
            cbSuffix.Items.Clear();
            cbSuffix.Items.Add("空格");
            cbSuffix.Items.Add("回车");
            cbSuffix.Items.Add("TAB");
            cbSuffix.Items.Add("End");
            cbSuffix.Items.Add("不带");
            cbSuffix.SelectedIndex = 0;
        }

        /// <summary>
        /// 界面设置为英文
        /// </summary>
        private void rbEnglish_Checked(object sender, RoutedEventArgs e)
        {
            language = 1;
            tiSector.Visibility = Visibility.Hidden;
            tiNCpuNumber.Visibility = Visibility.Hidden;
            tiId.Visibility = Visibility.Hidden;

            this.Title = "Read-only Device setup program";
            tbTestArea.Text = "Read card test Area";

            tbDecimalTenFour.Text = "10 no. in Decimal(last 4 bytes)";
            tbDecimalEightThree.Text = "8 no. in Decimal(last 3 bytes)";
            tbDecimal00EightThree.Text = "00 + 8 no. in Decimal(last 3 bytes)";
            tbDecimalEightFourRemove.Text = "8 no. in Decimal(last 4 bytes, Remove high 2 bit)";
            tbDecimalSeventeen.Text = "17 no. in Decimal(7 bytes, 4 bytes UID left pad 0)";

            tbHexadecimalEightFour.Text = "8 no. in Hexadecimal";
            tbHexadecimalSixThree.Text = "6 no. in Hexadecimal(last 3 bytes)";
            tbHexadecimal00SixThree.Text = "00 + 6 no. in Hexadecimal(last 3 bytes)";
            tbHexadecimalFourteenSeven.Text = "14 no. in Hexadecimal(7 bytes, 4 bytes UID left pad 0)";

            rbNormalCode.Content = "Positive output";
            rbFanMa.Content = "Reverse output";

            tbBeforeAdd.Text = "Before Data Add: ";
            tbAfterAdd.Text = "After Data add: ";
            tbSuffix.Text = "Suffix: ";
            tbData.Text = "Configuration Data: ";

            btnConnectDevice.Content = "Connect";
            btnDisConnectDevice.Content = "Disconnect";
            btnReadSetting.Content = "Read";
            btnWriteSetting.Content = "Set";

            // Rebuilding the list resets the suffix choice, and so byte 7, to index 0 in either
            // language.
            cbSuffix.Items.Clear();
            cbSuffix.Items.Add("Space");
            cbSuffix.Items.Add("Enter");
            cbSuffix.Items.Add("TAB");
            cbSuffix.Items.Add("End");
            cbSuffix.Items.Add("None");
            cbSuffix.SelectedIndex = 0;
        }

        /// <summary>
        /// 连接设备.
        /// </summary>
        private void btnConnectDevice_Click(object sender, RoutedEventArgs e)
        {
            // A device that is still open is closed before it is opened again.
            if (icdev.ToInt32() > 0)
                hc_exit(icdev);
            // A handle not greater than zero falls through to the failure message below.
            icdev = hc_init(100, 9600);

            if (icdev.ToInt32() > 0)
            {
                // The version is read as 18 bytes into a 24-byte buffer; zero bytes are stripped
                // from the text, which is decoded with the system's default code page.
                byte[] btRevision = new byte[24];

                // If hc_init gave a handle but this read fails, icdev keeps that handle and the
                // failure message is still shown.
                if (srd_ver(icdev, 18, btRevision) == 0)
                {
                    tbResult.Text = Encoding.Default.GetString(btRevision).Replace("\0", "");
                    dv_beep(icdev, 30);
                    return;
                }
            }

            if (language == 0)
                tbResult.Text = "设备连接失败.";
            else
                tbResult.Text = "Device Connection Failed.";
        }

        /// <summary>
        /// 断开设备.
        /// </summary>
        private void btnDisConnectDevice_Click(object sender, RoutedEventArgs e)
        {
            // hc_exit is called even when no device is open; icdev is then zeroed so the next
            // connect doesn't close the handle again.
            hc_exit(icdev);
            icdev = IntPtr.Zero;
            if (language == 0)
                tbResult.Text = "设备已断开连接.";
            else
                tbResult.Text = "Device disconnected.";
        }

        /// <summary>
        /// 读配置.
        /// </summary>
        private void btnReadSetting_Click(object sender, RoutedEventArgs e)
        {
            // Reading into a local buffer means a failed read leaves btConfiguration and the
            // controls as they were.
            byte[] btReadConfiguration = new byte[16];

            if (srd_eeprom(icdev, 0, 16, btReadConfiguration) != 0)
            {
                if (language == 0)
                    tbResult.Text = "读取配置失败.";
                else
                    tbResult.Text = "Failed to read configuration.";
                return;
            }

            // This is set before the controls are filled from the read block, so the change
            // handlers fired below leave tbSettingData alone. Once they are filled, the read block
            // is taken into btConfiguration.
            isRead = true;

            // A block whose first two bytes differ from those Window_Loaded writes is refused
            // before any control changes; isRead stays true, so the preview waits for
            // Control_GotFocus.
            if (btReadConfiguration[0] != 0xE8 || btReadConfiguration[1] != 0x02)
            {
                if (language == 0)
                    MessageBox.Show("无效的配置!");
                else
                    MessageBox.Show("Invalid configuration!");
                return;
            }

            txtSector.Text = btReadConfiguration[2].ToString();
            txtBlock.Text = btReadConfiguration[3].ToString();

            // Byte 4 picks the tab and buttons. Selecting a tab runs TabControl_SelectionChanged,
            // which clears and resets the format buttons, so the tab is selected before the
            // buttons from the block are checked.
            int OutTypeNo = btReadConfiguration[4];

            if (OutTypeNo == 0x40)
            {
                tiSector.IsSelected = true;
                rbOutAsc.IsChecked = true;

                // The top two bits of byte 8 choose the length mode and the low six hold the
                // length: 0x4A gives mode 1 and length 10. Mode 3 checks no button.
                int outTypeBit = btReadConfiguration[8] >> 6;
                if (outTypeBit == 0)
                    rbAscBlockLen.IsChecked = true;
                else if (outTypeBit == 1)
                {
                    rbAscInputLen.IsChecked = true;
                    txtAscLen.Text = (btReadConfiguration[8] & 0x3f).ToString();
                }
                else if (outTypeBit == 2)
                    rbAscOut.IsChecked = true;
                // The 16 bytes become 32 hex characters; from character 20 on come the 12
                // characters of bytes 10 to 15, the key.
                txtPassword.Text = BinToHexString(btReadConfiguration, 16).Substring(20);
            }
            else if (OutTypeNo == 0x50)
            {
                tiSector.IsSelected = true;
                rbOutHex.IsChecked = true;

                int outHexType = btReadConfiguration[8] >> 6;
                if (outHexType == 0)
                    rbHexBlockLen.IsChecked = true;
                else if (outHexType == 1)
                {
                    rbHexInputLen.IsChecked = true;
                    txtHexLen.Text = (btReadConfiguration[8] & 0x3f).ToString();
                }
                txtPassword.Text = BinToHexString(btReadConfiguration, 16).Substring(20);
            }
            else if (OutTypeNo != 0x60)
            {
                if (OutTypeNo < 0x40)
                {
                    tiUid.IsSelected = true;
                    // Values 0x20 to 0x3F are the reverse-output forms: 0x31 checks rbFanMa and
                    // becomes 0x11, which checks rbHexadecimalSixThree.
                    if (OutTypeNo - 0x20 < 0)
                        rbNormalCode.IsChecked = true;
                    else
                    {
                        rbFanMa.IsChecked = true;
                        OutTypeNo = OutTypeNo - 0x20;
                    }
                    switch (OutTypeNo)
                    {
                        case 0:
                            rbDecimalTenFour.IsChecked = true;
                            break;
                        case 1:
                            rbDecimalEightThree.IsChecked = true;
                            break;
                        case 2:
                            rbDecimal00EightThree.IsChecked = true;
                            break;
                        case 3:
                            rbDecimalEightFourRemove.IsChecked = true;
                            break;
                        case 4:
                            rbDecimalSeventeen.IsChecked = true;
                            break;
                        case 0x10:
                            rbHexadecimalEightFour.IsChecked = true;
                            break;
                        case 0x11:
                            rbHexadecimalSixThree.IsChecked = true;
                            break;
                        case 0x12:
                            rbHexadecimal00SixThree.IsChecked = true;
                            break;
                        case 0x13:
                            rbHexadecimalFourteenSeven.IsChecked = true;
                            break;
                        // An unknown code returns before the common bytes and the copy, so
                        // btConfiguration keeps only what the handlers wrote during the fill.
                        default:
                            if (language == 0)
                                MessageBox.Show("无效的工作及输出方式!");
                            else
                                MessageBox.Show("Invalid work and output mode!");
                            return;
                    }
                }
                else if (OutTypeNo < 0x70 || OutTypeNo > 0x84)
                {
                    if (OutTypeNo >= 0xb0 && OutTypeNo <= 0xcb)
                    {
                        tiNCpuNumber.IsSelected = true;
                        // Codes from 0xC0 are the reverse forms, 0x10 above the normal ones: 0xC8
                        // checks rbFanMa and becomes 0xB8, which checks
                        // rbNCpuHexadecimalEightFour. Codes such as 0xBC to 0xBF have no case and
                        // reach the error message.
                        if (OutTypeNo - 0xc0 < 0)
                            rbNormalCode.IsChecked = true;
                        else
                        {
                            rbFanMa.IsChecked = true;
                            OutTypeNo = OutTypeNo - 0x10;
                        }
                        switch (OutTypeNo)
                        {
                            case 0xb0:
                                rbNCpuDecimalTenFour.IsChecked = true;
                                break;
                            case 0xb1:
                                rbNCpuDecimalEightThree.IsChecked = true;
                                break;
                            case 0xb2:
                                rbNCpuDecimal00EightThree.IsChecked = true;
                                break;
                            case 0xb3:
                                rbNCpuDecimalEightFourRemove.IsChecked = true;
                                break;
                            case 0xb4:
                                rbNCpuDecimalSeventeen.IsChecked = true;
                                break;
                            case 0xb8:
                                rbNCpuHexadecimalEightFour.IsChecked = true;
                                break;
                            case 0xb9:
                                rbNCpuHexadecimalSixThree.IsChecked = true;
                                break;
                            case 0xba:
                                rbNCpuHexadecimal00SixThree.IsChecked = true;
                                break;
                            case 0xbb:
                                rbNCpuHexadecimalFourteenSeven.IsChecked = true;
                                break;
                            default:
                                if (language == 0)
                                    MessageBox.Show("无效的工作及输出方式!");
                                else
                                    MessageBox.Show("Invalid work and output mode!");
                                return;
                        }
                    }
                }
            }

            // Bytes 5 and 6 are each shown as one ASCII character; their change handlers write the
            // same bytes back.
            txtBefore.Text = Encoding.ASCII.GetString(btReadConfiguration, 5, 1);
            txtAfter.Text = Encoding.ASCII.GetString(btReadConfiguration, 6, 1);
            // Suffix codes map to list indexes by the same table as cbSuffix_SelectionChanged; an
            // unknown code leaves the current selection.
            switch (btReadConfiguration[7])
            {
                case 0x2c:
                    cbSuffix.SelectedIndex = 0;
                    break;
                case 0x28:
                    cbSuffix.SelectedIndex = 1;
                    break;
                case 0x2b:
                    cbSuffix.SelectedIndex = 2;
                    break;
                case 0x4d:
                    cbSuffix.SelectedIndex = 3;
                    break;
                case 0xf4:
                    cbSuffix.SelectedIndex = 4;
                    break;
                default:
                    break;
            }
            // Copying last makes btConfiguration match the device block exactly, including byte 9
            // and any byte a handler rewrote during the fill, such as the suffix the tab switch
            // picked.
            Array.Copy(btReadConfiguration, btConfiguration, 16);
            tbSettingData.Text = BinToHexString(btReadConfiguration, 16);
            if (language == 0)
                tbResult.Text = "读取配置成功.";
            else
                tbResult.Text = "Read Configuration Succeeded.";
        }

        /// <summary>
        /// 设置.
        /// </summary>
        private void btnWriteSetting_Click(object sender, RoutedEventArgs e)
        {
            // Both checks count characters only, and their messages are in Chinese whatever the
            // language.
            if (tiSector.IsSelected && txtPassword.Text.Length != 12)
            {
                MessageBox.Show("请输入12位的密码");
                return;
            }

            if (tiNCpuNumber.IsSelected && txtNCpuPin.Text.Length != 6)
            {
                MessageBox.Show("请输入6位的Pin");
                return;
            }

            // The block written is btConfiguration: the last block read, or the defaults, with the
            // change handlers' edits on top.
            if (swr_eeprom(icdev, 0, 16, btConfiguration) != 0)
            {
                if (language == 0)
                    tbResult.Text = "写配置失败!";
                else
                    tbResult.Text = "Failed to set configuration!";
                return;
            }

            if (language == 0)
                tbResult.Text = "写配置成功!";
            else
                tbResult.Text = "Setup Configuration succeeded!";
            // The beep sounds only after a successful write.
            dv_beep(icdev, 30);

            lbResult.Focus();
        }

        /// <summary>
        /// 设置数据TextBox的Margin
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The right margin is a sixth of the grid's width less 120: a 1200-wide grid gives 80,
            // and one narrower than 720 gives a negative margin.
            double width = gridSet.ActualWidth / 6;
            tbSettingData.Margin = new Thickness(0, 0, width - 120, 0);
        }

        /// <summary>
        /// 选择输出格式.
        /// </summary>
        private void rbFormat_Checked(object sender, RoutedEventArgs e)
        {
            // The sector-mode buttons are cleared so only the format just chosen shows as active.
            rbOutAsc.IsChecked = false;
            rbOutHex.IsChecked = false;
            // Buttons are tested in a fixed order and the first checked one wins; the codes match
            // those btnReadSetting_Click decodes.
            if (rbDecimalTenFour.IsChecked == true)
                outTypeInt = 0;
            else if (rbDecimalEightThree.IsChecked == true)
                outTypeInt = 1;
            else if (rbDecimal00EightThree.IsChecked == true)
                outTypeInt = 2;
            else if (rbDecimalEightFourRemove.IsChecked == true)
                outTypeInt = 3;
            else if (rbDecimalSeventeen.IsChecked == true)
                outTypeInt = 4;
            else if (rbHexadecimalEightFour.IsChecked == true)
                outTypeInt = 0x10;
            else if (rbHexadecimalSixThree.IsChecked == true)
                outTypeInt = 0x11;
            else if (rbHexadecimal00SixThree.IsChecked == true)
                outTypeInt = 0x12;
            else if (rbHexadecimalFourteenSeven.IsChecked == true)
                outTypeInt = 0x13;
            else if (rbNCpuDecimalTenFour.IsChecked == true)
                outTypeInt = 0xb0;
            else if (rbNCpuDecimalEightThree.IsChecked == true)
                outTypeInt = 0xb1;
            else if (rbNCpuDecimal00EightThree.IsChecked == true)
                outTypeInt = 0xb2;
            else if (rbNCpuDecimalEightFourRemove.IsChecked == true)
                outTypeInt = 0xb3;
            else if (rbNCpuDecimalSeventeen.IsChecked == true)
                outTypeInt = 0xb4;
            else if (rbNCpuHexadecimalEightFour.IsChecked == true)
                outTypeInt = 0xb8;
            else if (rbNCpuHexadecimalSixThree.IsChecked == true)
                outTypeInt = 0xb9;
            else if (rbNCpuHexadecimal00SixThree.IsChecked == true)
                outTypeInt = 0xba;
            else if (rbNCpuHexadecimalFourteenSeven.IsChecked == true)
                outTypeInt = 0xbb;
            // Byte 4 is rebuilt from the base code each time, so the reverse offset is never added
            // twice: base 0x11 with rbFanMa on the UID tab gives 0x31, and base 0xB8 on the CPU
            // tab gives 0xC8.
            btConfiguration[4] = outTypeInt;
            if (rbFanMa.IsChecked == true)
            {
                if (tiUid.IsSelected)
                    btConfiguration[4] += 0x20;
                else if (tiNCpuNumber.IsSelected)
                    btConfiguration[4] += 0x10;
            }

            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        /// <summary>
        /// 反码输出.
        /// </summary>
        private void rbFanMa_Checked(object sender, RoutedEventArgs e)
        {
            // This adds to whatever byte 4 holds, so it relies on byte 4 holding the normal code
            // when rbFanMa becomes checked; rbFanMa_Unchecked takes the same offset away. On other
            // tabs byte 4 is unchanged.
            if (tiUid.IsSelected)
                btConfiguration[4] += 0x20;
            else if (tiNCpuNumber.IsSelected)
                btConfiguration[4] += 0x10;
            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        /// <summary>
        /// 正码输出.
        /// </summary>
        private void rbFanMa_Unchecked(object sender, RoutedEventArgs e)
        {
            if (tiUid.IsSelected)
                btConfiguration[4] -= 0x20;
            else if (tiNCpuNumber.IsSelected)
                btConfiguration[4] -= 0x10;
            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        /// <summary>
        /// 数据前加.
        /// </summary>
        private void tbBefore_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtBefore.Text.Length > 0)
            {
                // Only the first character is kept; a non-ASCII character is encoded as '?'.
                btConfiguration[5] = Encoding.ASCII.GetBytes(txtBefore.Text)[0];
            }
            else
            {
                // An empty box stores 0.
                btConfiguration[5] = 0;
            }

            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        /// <summary>
        /// 数据后加.
        /// </summary>
        private void tbAfter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtAfter.Text.Length > 0)
            {
                btConfiguration[6] = Encoding.ASCII.GetBytes(txtAfter.Text)[0];
            }
            else
            {
                btConfiguration[6] = 0;
            }

            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        /// <summary>
        /// 后缀
        /// </summary>
        private void cbSuffix_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index order matches both language lists; an index of -1, as while the items are
            // cleared, changes nothing.
            switch (cbSuffix.SelectedIndex)
            {
                case 0:
                    btConfiguration[7] = 0x2c;
                    break;
                case 1:
                    btConfiguration[7] = 0x28;
                    break;
                case 2:
                    btConfiguration[7] = 0x2b;
                    break;
                case 3:
                    btConfiguration[7] = 0x4d;
                    break;
                case 4:
                    btConfiguration[7] = 0xf4;
                    break;
            }

            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        /// <summary>
        /// ASCII输出
        /// </summary>
        private void rbOutAsc_Checked(object sender, RoutedEventArgs e)
        {
            // Switches the sector tab to ASCII output: the ASCII length buttons are enabled, the
            // hex ones cleared and disabled, both length boxes hidden, and byte 4 set to 0x40,
            // with block length chosen by default. This handler doesn't refresh tbSettingData
            // itself.
            rbAscBlockLen.IsEnabled = true;
            rbAscInputLen.IsEnabled = true;
            rbAscOut.IsEnabled = true;
            tbAscLen.Visibility = Visibility.Hidden;
            txtAscLen.Visibility = Visibility.Hidden;

            rbHexBlockLen.IsChecked = false;
            rbHexInputLen.IsChecked = false;
            rbHexBlockLen.IsEnabled = false;
            rbHexInputLen.IsEnabled = false;
            tbHexLen.Visibility = Visibility.Hidden;
            txtHexLen.Visibility = Visibility.Hidden;

            btConfiguration[4] = 0x40;
            rbAscBlockLen.IsChecked = true;
        }

        /// <summary>
        /// 十六进制输出
        /// </summary>
        private void tbOutHex_Checked(object sender, RoutedEventArgs e)
        {
            rbAscBlockLen.IsChecked = false;
            rbAscInputLen.IsChecked = false;
            rbAscOut.IsChecked = false;
            rbAscBlockLen.IsEnabled = false;
            rbAscInputLen.IsEnabled = false;
            rbAscOut.IsEnabled = false;
            tbAscLen.Visibility = Visibility.Hidden;
            txtAscLen.Visibility = Visibility.Hidden;

            rbHexBlockLen.IsEnabled = true;
            rbHexInputLen.IsEnabled = true;
            tbHexLen.Visibility = Visibility.Hidden;
            txtHexLen.Visibility = Visibility.Hidden;

            // Same steps for hex output, with byte 4 set to 0x50; hex output has no third length
            // option.
            btConfiguration[4] = 0x50;
            rbHexBlockLen.IsChecked = true;
        }

        private void rbAscOut_Checked(object sender, RoutedEventArgs e)
        {
            // The checked length button sets byte 8: block length 0, typed length 0x40 with length
            // 0 until txtAscLen_TextChanged adds the typed value, and the third option 0x80.
            // Leaving typed length empties txtAscLen so no stale length is shown.
            if (rbAscBlockLen.IsChecked == true)
            {
                txtAscLen.Visibility = Visibility.Hidden;
                tbAscLen.Visibility = Visibility.Hidden;
                btConfiguration[8] = 0;
                txtAscLen.Text = "";
            }
            else if (rbAscInputLen.IsChecked == true)
            {
                txtAscLen.Visibility = Visibility.Visible;
                tbAscLen.Visibility = Visibility.Visible;
                btConfiguration[8] = 0x40;
            }
            else if (rbAscOut.IsChecked == true)
            {
                txtAscLen.Visibility = Visibility.Hidden;
                tbAscLen.Visibility = Visibility.Hidden;
                btConfiguration[8] = 0x80;
                txtAscLen.Text = "";
            }
            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        private void rbHexOut_Checked(object sender, RoutedEventArgs e)
        {
            // Hex counterpart of rbAscOut_Checked, with only the block-length and typed-length
            // modes.
            if (rbHexBlockLen.IsChecked == true)
            {
                tbHexLen.Visibility = Visibility.Hidden;
                txtHexLen.Visibility = Visibility.Hidden;
                btConfiguration[8] = 0;
                txtHexLen.Text = "";
            }
            else if (rbHexInputLen.IsChecked == true)
            {
                tbHexLen.Visibility = Visibility.Visible;
                txtHexLen.Visibility = Visibility.Visible;
                btConfiguration[8] = 0x40;
            }
            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        private void txtSector_TextChanged(object sender, TextChangedEventArgs e)
        {
            // btConfiguration follows the box even while a read fills it; only tbSettingData waits
            // for the read to finish.
            if (txtSector.Text.Length > 0)
            {
                // TryParse writes byte 2 directly and leaves 0 there on failure, as for "300"; the
                // box is then emptied.
                if (!byte.TryParse(txtSector.Text, out btConfiguration[2]))
                {
                    MessageBox.Show("无效的扇区!");
                    txtSector.Text = "";
                    return;
                }
            }
            else
                btConfiguration[2] = 0;

            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        private void txtBlock_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtBlock.Text.Length > 0)
            {
                // Same rule for the block number in byte 3.
                if (!byte.TryParse(txtBlock.Text, out btConfiguration[3]))
                {
                    MessageBox.Show("无效的块!");
                    txtBlock.Text = "";
                    return;
                }
            }
            else
                btConfiguration[3] = 0;

            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        /// <summary>
        /// 切换设置.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every format and sector-mode button is unchecked first, so checking the default for
            // the new tab raises its Checked handler even if it was checked before.
            rbDecimalTenFour.IsChecked = false;
            rbDecimalEightThree.IsChecked = false;
            rbDecimal00EightThree.IsChecked = false;
            rbDecimalEightFourRemove.IsChecked = false;
            rbDecimalSeventeen.IsChecked = false;

            rbHexadecimalEightFour.IsChecked = false;
            rbHexadecimalSixThree.IsChecked = false;
            rbHexadecimal00SixThree.IsChecked = false;
            rbHexadecimalFourteenSeven.IsChecked = false;

            rbNCpuDecimalTenFour.IsChecked = false;
            rbNCpuDecimalEightThree.IsChecked = false;
            rbNCpuDecimal00EightThree.IsChecked = false;
            rbNCpuDecimalEightFourRemove.IsChecked = false;
            rbNCpuDecimalSeventeen.IsChecked = false;

            rbNCpuHexadecimalEightFour.IsChecked = false;
            rbNCpuHexadecimalSixThree.IsChecked = false;
            rbNCpuHexadecimal00SixThree.IsChecked = false;
            rbNCpuHexadecimalFourteenSeven.IsChecked = false;

            rbOutAsc.IsChecked = false;
            rbOutHex.IsChecked = false;

            // The UID and CPU tabs show the output grid with normal output and rbDecimalTenFour or
            // rbNCpuDecimalTenFour checked; the sector tab hides it, picks suffix index 1 and
            // ASCII output; the ID tab hides it and checks rbIDNumber.
            if (tiUid.IsSelected)
            {
                gdOutput.Visibility = Visibility.Visible;
                rbIDNumber.IsChecked = false;
                rbNormalCode.IsChecked = true;
                rbDecimalTenFour.IsChecked = true;
            }
            else if (tiSector.IsSelected)
            {
                gdOutput.Visibility = Visibility.Collapsed;
                cbSuffix.SelectedIndex = 1;
                rbIDNumber.IsChecked = false;
                rbOutAsc.IsChecked = true;
                // Clearing both output-direction buttons on the sector and ID tabs leaves no
                // reverse offset in play; rbFanMa_Unchecked changes byte 4 only on the UID and CPU
                // tabs.
                rbNormalCode.IsChecked = false;
                rbFanMa.IsChecked = false;
            }
            else if (tiNCpuNumber.IsSelected)
            {
                gdOutput.Visibility = Visibility.Visible;
                rbIDNumber.IsChecked = false;
                rbNormalCode.IsChecked = true;
                rbNCpuDecimalTenFour.IsChecked = true;
            }
            else if (tiId.IsSelected)
            {
                gdOutput.Visibility = Visibility.Collapsed;
                rbIDNumber.IsChecked = true;
                rbNormalCode.IsChecked = false;
                rbFanMa.IsChecked = false;
            }
        }

        private void txtAscLen_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The box counts only in typed-length mode; otherwise its changes are ignored.
            if (rbAscInputLen.IsChecked == true)
            {
                if (txtAscLen.Text.Length > 0)
                {
                    byte ascLen;
                    // Two digits at most always fit a byte. Values from 64 to 99, and a symbol
                    // that a shifted digit key types, are rejected here.
                    if (!byte.TryParse(txtAscLen.Text, out ascLen) || ascLen > 63)
                    {
                        MessageBox.Show("输入长度不能大于63!");
                        txtAscLen.Text = "";
                        return;
                    }
                    // The length goes in the low six bits with mode 1 above: "10" gives 0x4A. An
                    // empty box gives 0x40, length 0.
                    btConfiguration[8] = (byte)(ascLen | 0x40);

                }
                else
                    btConfiguration[8] = 0x40;
                if (!isRead)
                {
                    tbSettingData.Text = BinToHexString(btConfiguration, 16);
                }
            }
        }

        private void txtHexLen_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (rbHexInputLen.IsChecked == true)
            {
                if (txtHexLen.Text.Length > 0)
                {
                    byte hexLen;
                    // Same range check as txtAscLen_TextChanged, 0 to 63: "25" gives 0x59 and "64"
                    // is refused.
                    if (!byte.TryParse(txtHexLen.Text, out hexLen) || hexLen > 63)
                    {
                        MessageBox.Show("输入长度不能大于63!");
                        txtHexLen.Text = "";
                        return;
                    }
                    btConfiguration[8] = (byte)(hexLen | 0x40);

                }
                else
                    btConfiguration[8] = 0x40;
                if (!isRead)
                {
                    tbSettingData.Text = BinToHexString(btConfiguration, 16);
                }
            }
        }

        /// <summary>
        /// Mifare卡密码.
        /// </summary>
        private void txtPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is padded to 12 hex characters so a partly typed key still yields six
            // bytes. For example, "AB" becomes "AB0000000000". The result fills bytes 10 to 15
            // of the block, also while a read fills the box.
            byte[] btPassword = HexStringToBin(txtPassword.Text.PadRight(12, '0'));
            // Text longer than 12 isn't padded: an odd length such as 13 is refused here, and an
            // even length such as 14 gives seven bytes, of which only the first six are copied.
            if (btPassword == null)
            {
                MessageBox.Show("无效的密码!");
                txtPassword.Text = "";
                return;
            }
            Array.Copy(btPassword, 0, btConfiguration, 10, 6);
            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        /// <summary>
        /// 清空文本框.
        /// </summary>
        private void lbResult_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            lbResult.Text = "";
        }

        /// <summary>
        /// 判断数字以外的字符.
        /// </summary>
        private void txtNumber_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only top-row and keypad digit keys, Tab and Backspace get through; every other key,
            // Delete and the arrows included, is swallowed. Shift isn't checked, since only the
            // key is tested.
            if (e.Key < Key.D0 || e.Key > Key.D9)
            {
                if (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                {
                    if (e.Key != Key.Tab && e.Key != Key.Back)
                        e.Handled = true;
                }
            }
        }

        /// <summary>
        /// 判断16进制以外的字符.
        /// </summary>
        private void txtPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Adds the A to F letter keys to the digit filter; letters pass in either case, and
            // Convert.ToByte reads both as hex.
            if (e.Key < Key.D0 || e.Key > Key.D9)
            {
                if (e.Key < Key.NumPad0 || e.Key > Key.NumPad9)
                {
                    if (e.Key < Key.A || e.Key > Key.F)
                    {
                        if (e.Key != Key.Tab && e.Key != Key.Back)
                            e.Handled = true;
                    }
                }
            }
        }

        private void Control_GotFocus(object sender, RoutedEventArgs e)
        {
            // Any focus on a control ends the read display, so the handlers refresh tbSettingData
            // again.
            isRead = false;
        }

        private void rbIDNumber_Checked(object sender, RoutedEventArgs e)
        {
            // The ID tab writes 0xB0, the same code as rbNCpuDecimalTenFour, so a later read of
            // that block opens the CPU tab.
            btConfiguration[4] = 0xb0;
            if (!isRead)
            {
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }

        private void txtNCpuPin_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Unlike the key box, nothing is stored while isRead is true. The Pin is padded to six
            // hex characters, three bytes, written to bytes 10 to 12: "12" gives 0x12, 0x00, 0x00.
            // Bytes 13 to 15 keep whatever the key or a read left there.
            if (!isRead)
            {
                byte[] btPin = HexStringToBin(txtNCpuPin.Text.PadRight(6, '0'));
                if (btPin == null)
                {
                    MessageBox.Show("无效的Pin!");
                    txtNCpuPin.Text = "";
                    return;
                }
                Array.Copy(btPin, 0, btConfiguration, 10, 3);
                tbSettingData.Text = BinToHexString(btConfiguration, 16);
            }
        }
    }
}
