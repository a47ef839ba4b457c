/*
 * Drives a device firmware upgrade as a state machine on _currentUpgradeSteps, with three
 * BackgroundWorkers doing the blocking device calls off the UI thread. AdjustButton lays out each
 * step and, in CheckDevice, starts a presence check; that check's completion starts a firmware
 * version read, whose completion chooses DeviceDetected or NoNeedUpgrade. The Update button moves
 * to Upgrade and runs a worker that rebuilds fw.hex from packaged resources and hands it to a
 * native flasher, which reports progress through a callback. On success the version read runs
 * again in End to confirm the result. Failures open an ExceptionWindow and close this window.
 */
using DordaTia.Utility;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace DordaTia.Views {
    /// <summary>
    /// UpgradeWindow.xaml 偌腕
    /// </summary>
    public partial class UpgradeWindow : Window {
        /// <summary>
        /// Declares the delegate as a Cdecl function pointer type so native code can call it with a
        /// progress percentage.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void DllCallBackDelegate(int percent);
        
        public UpgradeWindow() {
            InitializeComponent();

            // Starting in CheckDevice means the first AdjustButton call from Window_Loaded starts
            // the presence check.
            this._currentUpgradeSteps = UpgradeSteps.CheckDevice;
        }

        /// <summary>
        /// 揤腕數呴扂
        /// </summary>
        private UpgradeSteps _currentUpgradeSteps;

        /// <summary>
        /// 汜傷等陓洘桶諉諳腔謗徹杅搲
        /// </summary>
        private UpdateInfo _updateInfo;

        #region 揤昜儅

        /// <summary>
        /// Every worker start is guarded by IsBusy, because RunWorkerAsync throws
        /// InvalidOperationException when the worker is already running.
        /// </summary>
        private BackgroundWorker _checkDeviceWorker = new BackgroundWorker();

        /// <summary>
        /// This worker is started from three places: presence check success, device arrival and
        /// upgrade success. Its completion handler therefore branches on the current step.
        /// </summary>
        private BackgroundWorker _checkFWVersionWorker = new BackgroundWorker();

        /// <summary>
        /// OnClosing refuses to close the window while this worker is busy.
        /// </summary>
        private BackgroundWorker _upgradeWorker = new BackgroundWorker();

        #endregion

        /// <summary>
        /// 妏蚚揤昜腔扂脤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            #region 場宎趙揤昜儅

            // 譆渾撰睫祑挹揹最唗
            this._checkDeviceWorker.WorkerSupportsCancellation = true;
            // DoWork runs on a thread-pool thread. RunWorkerCompleted is raised back on the UI
            // thread that started the worker, which is why only the completion handlers touch
            // controls.
            this._checkDeviceWorker.DoWork += new DoWorkEventHandler(this.CheckDeviceWorker_DoWork);
            this._checkDeviceWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.CheckDeviceWorker_RunWorkerCompleted);

            // 譆渾撰睫祑挹揹最唗
            this._checkFWVersionWorker.WorkerSupportsCancellation = true;
            this._checkFWVersionWorker.DoWork += new DoWorkEventHandler(this.CheckFWVersionWorker_DoWork);
            this._checkFWVersionWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.CheckFWVersionWorker_RunWorkerCompleted);

            // 譆渾撰睫祑挹揹最唗
            this._upgradeWorker.WorkerSupportsCancellation = true;
            this._upgradeWorker.DoWork += new DoWorkEventHandler(this.UpgradeWorker_DoWork);
            this._upgradeWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.UpgradeWorker_RunWorkerCompleted);

            #endregion

            // The delegate is kept in a field because native code holds only the raw function
            // pointer, and that pointer does not keep the delegate alive for the garbage
            // collector. Registering it here lets the flasher report progress to OnDllCallBack.
            DllCallBack = new DllCallBackDelegate(OnDllCallBack);
            DeviceInterface.upgrade_progress_percent(Marshal.GetFunctionPointerForDelegate(DllCallBack));

            /// 奻け揤
            this.uc_Upgrade.Type = this._currentUpgradeSteps;
            AdjustButton();
        }

        /// <summary>
        /// 努饜唗瞰瀾腔諳⺍
        /// </summary>
        private void AdjustButton() {
            // Keeping the control's Type in step here means a state change only needs to set
            // _currentUpgradeSteps and call this method.
            uc_Upgrade.Type = this._currentUpgradeSteps;

            // Update is enabled only in DeviceDetected. Cancel is disabled only in Upgrade, in
            // line with OnClosing refusing to close during the upgrade.
            switch (this._currentUpgradeSteps) {
                case UpgradeSteps.CheckDevice:
                    btn_Cancel.IsEnabled = true;
                    btn_Cancel.Visibility = Visibility.Visible;
                    btn_Update.IsEnabled = false;
                    btn_Update.Visibility = Visibility.Visible;
                    btn_Close.Visibility = Visibility.Hidden;
                    break;
                case UpgradeSteps.DeviceDetected:
                    btn_Cancel.IsEnabled = true;
                    btn_Cancel.Visibility = Visibility.Visible;
                    btn_Update.IsEnabled = true;
                    btn_Update.Visibility = Visibility.Visible;
                    btn_Close.Visibility = Visibility.Hidden;
                    // 絞ゴ譗掘
                    this.uc_Upgrade.CurrentVersion = this._updateInfo.ActDevFWVer;
                    // 郔陓掘
                    this.uc_Upgrade.LatestVersion = this._updateInfo.GetDevFWVer(1);
                    break;
                case UpgradeSteps.NoNeedUpgrade:
                    btn_Cancel.IsEnabled = true;
                    btn_Cancel.Visibility = Visibility.Visible;
                    btn_Update.IsEnabled = false;
                    btn_Update.Visibility = Visibility.Visible;
                    btn_Close.Visibility = Visibility.Hidden;
                    // 汜傷儂ゴ
                    this.uc_Upgrade.DevVersion = this._updateInfo.GetDevFWVer(1);
                    break;
                case UpgradeSteps.Upgrade:
                    btn_Cancel.IsEnabled = false;
                    btn_Cancel.Visibility = Visibility.Visible;
                    btn_Update.IsEnabled = false;
                    btn_Update.Visibility = Visibility.Visible;
                    btn_Close.Visibility = Visibility.Hidden;
                    break;
                case UpgradeSteps.End:
                    // Close is the only button left, and it works here because the upgrade worker
                    // has finished.
                    image_dev.Source = new BitmapImage(new Uri(@"/Images/PELTENO.png", UriKind.Relative));
                    tb_prompt.Visibility = Visibility.Hidden;
                    tb_setmode.Visibility = Visibility.Hidden;
                    btn_Cancel.Visibility = Visibility.Hidden;
                    btn_Update.Visibility = Visibility.Hidden;
                    btn_Close.IsEnabled = true;
                    btn_Close.Visibility = Visibility.Visible;
                    // 汜傷儂ゴ
                    this.uc_Upgrade.DevVersion = this._updateInfo.GetDevFWVer(1);
                    break;
                default:
                    break;
            }

            //! 嶲擂勤砓恅璃
            string binPath = AppDomain.CurrentDomain.BaseDirectory;
            string resourceFileName = $@"{binPath}\DeviceUpdater.resources";
            // _updateInfo is rebuilt from DeviceUpdater.resources beside the executable on every
            // call, after the switch has read the previous instance. The first call, in
            // CheckDevice, creates it before the version read needs it. Later calls replace the
            // instance that the version read filled in.
            _updateInfo = new UpdateInfo(resourceFileName);

            // Only CheckDevice starts work from here; later steps are started by button clicks and
            // worker completions.
            if (this._currentUpgradeSteps == UpgradeSteps.CheckDevice) {
                if (!this._checkDeviceWorker.IsBusy) {
                    this._checkDeviceWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Watches for arrival of the device and bootloader IDs added in CheckDeviceWorker_DoWork.
        /// It gets its window handle in OnSourceInitialized and its window messages through
        /// WindowProc.
        /// </summary>
        private DeviceListener _devlistener = new DeviceListener();

        /// <summary>
        /// e.Result stays null when neither the device nor its bootloader answers. The completion
        /// handler then does nothing, so the window waits in CheckDevice until the listener reports
        /// a connection.
        /// </summary>
        private void CheckDeviceWorker_DoWork(object sender, DoWorkEventArgs e) {
            _devlistener.AddDevice(Common.Dev_VidPid);
            _devlistener.AddDevice(Common.BL_VidPid);

            // The bootloader probe is tried only after the normal probe's three attempts have
            // failed.
            if (IsExist(Common.Dev_VidPid) || IsExistInBL(Common.Dev_VidPid)) {
                e.Result = Result.SUCCESS;
            }
        }

        /// <summary>
        /// Polls up to three times with Delay(100) between tries. VID and PID are hex strings, so
        /// "1A2B" parses to 6699, and a non-hex string makes Convert throw inside the worker.
        /// </summary>
        private bool IsExist(VidPid vidPid) {
            int nTimeout = 0;
            while (nTimeout < 3) {
                if (Common._device.IsExist(Convert.ToUInt32(vidPid.strVID, 16), Convert.ToUInt32(vidPid.strPID, 16), null, 0)) {
                    return true;
                }

                nTimeout++;
                Common._device.Delay(100);
            }

            return false;
        }

        /// <summary>
        /// Opens the bootloader's IDs, passing the device PID and the remaining arguments to
        /// OpenDev as given. A non-zero handle counts as found, and AbortBL is called on it before
        /// returning true. From vidPid only the PID is used.
        /// </summary>
        private bool IsExistInBL(VidPid vidPid) {
            IntPtr hDev = IntPtr.Zero;
            int nTimeout = 0;
            while (nTimeout < 3) {
                hDev = Common._device.OpenDev(Convert.ToUInt32(Common.BL_VidPid.strVID, 16), Convert.ToUInt32(Common.BL_VidPid.strPID, 16),
                                        Convert.ToUInt16(vidPid.strPID, 16), 2.0f, 0x0C, 0x5B, 0x00, 0x00);

                if (hDev != IntPtr.Zero) {
                    Common._device.AbortBL(hDev);
                    return true;
                }

                nTimeout++;
                Common._device.Delay(100);
            }

            return false;
        }
        /// <summary>
        /// CheckDeviceWorker_DoWork only ever stores SUCCESS, so with its current body this handler
        /// either starts the version read or does nothing.
        /// </summary>
        private void CheckDeviceWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Result != null) {
                Result result = (Result)e.Result;

                if (result != Result.SUCCESS) {
                    ShowExceptionWindow(result);
                    return;
                }

                if (!this._checkFWVersionWorker.IsBusy) {
                    this._checkFWVersionWorker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Opens the device up to ten times, Delay(1000) apart, then reads the version up to ten
        /// times. NO_DEVICE is stored if the open fails or every read fails. A null result means
        /// success, with ActDevFWVer and DevSameVer set.
        /// </summary>
        private void CheckFWVersionWorker_DoWork(object sender, DoWorkEventArgs e) {
            int nTimeout = 0;
            IntPtr hDev = IntPtr.Zero;
            while (nTimeout < 10) {
                hDev = Common._device.OpenDev(Convert.ToUInt32(Common.Dev_VidPid.strVID, 16), Convert.ToUInt32(Common.Dev_VidPid.strPID, 16),
                                        0x00, 0, 0x04, 0x5B, 0x00, 0x00);
                if (hDev != IntPtr.Zero) {
                    break;
                }
                nTimeout++;
                Common._device.Delay(1000);
            }


            if (hDev != IntPtr.Zero) {
                nTimeout = 0;
                string szDevFWVer = "";
                do {
                    szDevFWVer = Common._device.GetDevFWVer(hDev, true, 1);

                    // An empty string or "0.00.00" counts as no answer yet. A good read breaks out
                    // before nTimeout++, so nTimeout stays below 10; ten failed reads leave it at
                    // exactly 10.
                    if ((!String.IsNullOrEmpty(szDevFWVer)) && (szDevFWVer != "0.00.00")) {
                        _updateInfo.ActDevFWVer = szDevFWVer;
                        // String.Compare is a culture-sensitive text comparison, not a numeric
                        // one. Comparing "1.02.00" with "1.10.00", the third character '0' sorts
                        // before '1', so the result is negative and is read as an older device.
                        _updateInfo.DevSameVer = String.Compare(szDevFWVer, _updateInfo.GetDevFWVer(1));
                        break;
                    } else {
                        Common._device.Delay(1000);
                    }

                    nTimeout++;
                } while (nTimeout < 10);

                if (nTimeout >= 10) {
                    e.Result = Result.NO_DEVICE;
                }

                // The handle is closed on both the success path and the timeout path.
                Common._device.CloseDev(hDev);
            } else {
                e.Result = Result.NO_DEVICE;
            }
        }

        private void CheckFWVersionWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            // Any stored result is an error here, because success leaves e.Result null.
            if (e.Result != null) {
                Result result = (Result)e.Result;
                ShowExceptionWindow(result);
                return;
            }

            if (this._currentUpgradeSteps == UpgradeSteps.CheckDevice) {
                // A negative DevSameVer means the device version sorts before the packaged one and
                // needs the update. Zero or positive means no update.
                if (_updateInfo.DevSameVer < 0) {
                    this._currentUpgradeSteps = UpgradeSteps.DeviceDetected;
                } else {
                    this._currentUpgradeSteps = UpgradeSteps.NoNeedUpgrade;
                }
            } else if (this._currentUpgradeSteps == UpgradeSteps.End) {
                // In End this read confirms the flash: the device must now report exactly the
                // packaged version, otherwise FAIL is shown.
                if (_updateInfo.DevSameVer != 0) {
                    ShowExceptionWindow(Result.FAIL);
                }
            }

            AdjustButton();
        }

        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);

            // The HWND exists only from this point on, so the message hook and the listener's
            // Start, which needs the handle, cannot run earlier.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null) {
                source.AddHook(WindowProc);
            }

            _devlistener.RaiseDeviceEvent += HandleDeviceListenerEvent;
            _devlistener.Start(new WindowInteropHelper(this).Handle);
        }

        /// <summary>
        /// Window脤悜湔桶腔麼軞杅ゼ
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        protected virtual IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            // Every window message goes through the listener, which sets handled itself. The hook
            // always returns zero.
            _devlistener.Process(hwnd, msg, wParam, lParam, ref handled);

            return IntPtr.Zero;
        }

        private void HandleDeviceListenerEvent(object sender, DeviceListenerEvent e) {
            // Only connections during CheckDevice are acted on. This is how a device plugged in
            // after a failed presence check gets its version read.
            if (e.IsConnected()) {
                if (this._currentUpgradeSteps == UpgradeSteps.CheckDevice) {
                    if (!this._checkFWVersionWorker.IsBusy) {
                        this._checkFWVersionWorker.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// The native flasher cannot be cancelled and reads fw.hex until it returns, so no close
        /// path (close image, title bar) may close the window while the upgrade worker runs; the
        /// Cancel button is disabled then for the same reason.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            e.Cancel = this._upgradeWorker.IsBusy;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);

            // The listener is unregistered and the workers are asked to cancel. CancelAsync only
            // sets CancellationPending and does not stop a DoWork that is already running.
            _devlistener.RemoveAll();
            _devlistener.RaiseDeviceEvent -= HandleDeviceListenerEvent;

            //譆渾樞徹睫祑挹揹最唗龰椯
            this._checkDeviceWorker.CancelAsync();
            this._checkFWVersionWorker.CancelAsync();
            this._upgradeWorker.CancelAsync();

            //!オ奀伴party丣恅璃
            string binPath = AppDomain.CurrentDomain.BaseDirectory;
            // Removes the fw.hex that RecoverHex left in the executable's folder.
            string hexFilePath = $"{binPath}fw.hex";
            if (File.Exists(hexFilePath)) {
                File.Delete(hexFilePath);
            }
        }

        /// <summary>
        /// 腕寞撰萇虴僅ゎ饜雄脤昜扂脤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // The close goes through OnClosing, so it does nothing while the upgrade worker is
            // busy.
            this.Close();
        }

        /// <summary>
        /// 腕勤砓渣昫珜徹賦旰ゎ饜雄脤昜扂脤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Image_KeyDown(object sender, KeyEventArgs e) {
            // Only Enter closes the window; other keys are ignored.
            if (e.Key == Key.Return) {
                this.Close();
            }
        }

        /// <summary>
        /// 羋傖扂脤嗣虴宒勤桶悜棟
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            try {
                // DragMove lets the user move the window by pressing on any area that a child
                // element does not handle. It throws InvalidOperationException when the left
                // button is not down, and every exception is swallowed here.
                DragMove();
            } catch (Exception) {
            }
        }

        /// <summary>
        /// 勤砓腔MouseHover徹脤昜
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonUp(e);
        }
        /// <summary>
        /// 凳昜虴宒勤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Cancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// 陔崝虴宒勤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Update_Click(object sender, RoutedEventArgs e) {
            // The step is set and the buttons disabled before the worker starts. A second click
            // cannot start another upgrade, and OnClosing blocks closing once the worker is
            // running.
            this._currentUpgradeSteps = UpgradeSteps.Upgrade;
            AdjustButton();

            if (!this._upgradeWorker.IsBusy) {
                this._upgradeWorker.RunWorkerAsync();
            }
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Rebuilds a hex file line by line from the resources file, in the executable's folder.
        /// isNxp selects the device firmware lines and fw.hex; otherwise it uses the flash firmware
        /// lines and flashfw.hex. A line count of 3 writes three lines, and zero leaves an empty
        /// file.
        /// </summary>
        private string RecoverHex(bool isNxp) {
            string strHexName;
            uint uiLineNum = isNxp ? this._updateInfo.GetDevFWLineNum(1) : this._updateInfo.GetFlashFWLineNum(1);
            long lPos = 0;

            if (isNxp) {
                //! 盄鍔恅璃
                string binPath = AppDomain.CurrentDomain.BaseDirectory;
                strHexName = $"{binPath}fw.hex";
                if (File.Exists(strHexName)) {
                    File.Delete(strHexName);
                }
            } else {
                //! 盄鍔恅璃
                string binPath = AppDomain.CurrentDomain.BaseDirectory;
                strHexName = $"{binPath}flashfw.hex";
                if (File.Exists(strHexName)) {
                    File.Delete(strHexName);
                }
            }

            // The using block flushes and closes the file before its path is returned, so the
            // native flasher reads the complete contents.
            using (StreamWriter hex_file = new StreamWriter(strHexName)) {
                while (lPos < uiLineNum) {
                    string strResLineData = isNxp ? this._updateInfo.GetDevFWLine(1, (int)lPos) : this._updateInfo.GetFlashFWLine(1, (int)lPos);
                    hex_file.WriteLine(strResLineData);

                    lPos++;
                }
            }

            return strHexName;
        }

        private void UpgradeWorker_DoWork(object sender, DoWorkEventArgs e) {
            string strHexName = RecoverHex(true);

            // The arguments 2 and UpdateType_110E go to the native call as given. Only a failing
            // Result is stored, so a null e.Result means success.
            Result result = DeviceInterface.upgrade_firmware_process(Convert.ToUInt16(Common.Dev_VidPid.strVID, 16), Convert.ToUInt16(Common.Dev_VidPid.strPID, 16),
                                                                    strHexName, 2, UpdateType.UpdateType_110E);
            if (result != Result.SUCCESS) {
                e.Result = result;
                return;
            }
        }

        /// <summary>
        /// Writes whole sectors until the file is at least GetFlashFWFileSize(1) bytes, so the last
        /// sector can overshoot. With 4096-byte sectors and a size of 10000, three sectors give
        /// 12288 bytes.
        /// </summary>
        private string RecoverBin() {
            long lFileSize = this._updateInfo.GetFlashFWFileSize(1);
            long lPos = 0;
            //! 盄鍔恅璃
            //! 盄鍔恅璃
            string binPath = AppDomain.CurrentDomain.BaseDirectory;
            string strBinName = $"{binPath}FW.bin";
            if (File.Exists(strBinName)) {
                File.Delete(strBinName);
            }

            using (BinaryWriter bw = new BinaryWriter(new FileStream(strBinName, FileMode.Create))) {
                while (bw.BaseStream.Length < lFileSize) {
                    byte[] SectorData = this._updateInfo.GetFlashFWSector(1, (int)lPos);
                    bw.Write(SectorData);
                    lPos++;
                }
            }

            return strBinName;
        }

        #region dllCallBack

        private static DllCallBackDelegate DllCallBack;

        /// <summary>
        /// Runs when native code reports progress during upgrade_firmware_process.
        /// Dispatcher.Invoke performs the update on the UI thread and blocks the calling thread
        /// until it is done.
        /// </summary>
        private void OnDllCallBack(int percent) {
            Application.Current.Dispatcher.Invoke(() => {
                uc_Upgrade.Percentage = percent;
            });
        }
        #endregion

        private void UpgradeWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            if (e.Result != null) {
                Result result = (Result)e.Result;// 悵湔
                ShowExceptionWindow(result);
                return;
            }

            // AdjustButton is not called yet, so the Upgrade layout stays until the confirming
            // version read completes. Delay(2000) runs on the UI thread before that read starts.
            this._currentUpgradeSteps = UpgradeSteps.End;
            Common._device.Delay(2000);
            if (!this._checkFWVersionWorker.IsBusy) {
                this._checkFWVersionWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 瞰吀嗣腔嚐島俴
        /// </summary>
        /// <param name="exMsg"></param>
        private void ShowExceptionWindow(Result exMsg) {
            // The ExceptionWindow is shown before this window closes, and Close still passes
            // through OnClosing.
            ExceptionWindow win = new ExceptionWindow(exMsg);
            win.Show();
            this.Close();
        }
    }
}
