/*
 * Drives a single-window firmware updater for one USB pen. A 500 ms one-shot timer is armed by the
 * constructor and by every device-change message. When it fires, it enumerates pens, reads the
 * pen's version and the bundled package's version, and moves the form into connecting mode, where
 * a dotted version compare decides whether the Update button is enabled. The click handler checks
 * for mains power, switches to updating mode and runs the upgrade on a Task, which reports
 * progress back to the UI thread through Invoke and ends in finish mode. currentPenStatus is
 * shared by these paths: while it is UPDATING the timer does nothing, and strUpdatedPenId keeps an
 * already updated pen from being offered again.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Evmetix.Live.PenAccess.Client;
using Evmetix.Live.PenAccess.Common;
using PenException = Evmetix.Live.PenAccess.Client.PenException;
using PenFirmwareUpdate.Properties;

namespace PenFirmwareUpdate
{
    /// <summary>
    /// 指示器FWアップデーターフォーム
    /// </summary>
    public partial class FormFWUpdate : Form
    {
        // ペンの状態
        private enum LORVOLIN_TOUCH_PEN_STATUS
        {
            PEN_STATUS_UPDATING,          // アップデート中
            PEN_STATUS_UPDATE_FINISHING,  // アップデート完了
            PEN_STATUS_NOTHING,           // 未接続
            PEN_STATUS_CONNECTING,        // 接続中
            PEN_STATUS_MAX
        }
        // FWバージョン確認結果
        private enum PEN_FIRMWARE_VERSION_CHECK
        {
            /// <summary>
            /// Result of checkFirmwareVersion from the package's point of view: VERSION_NEWER means
            /// the package version is higher than the pen's, VERSION_OLDER means the pen's is
            /// higher.
            /// </summary>
            VERSION_NEWER,
            VERSION_SAME,
            VERSION_OLDER,
            VERSION_UNSUPPORTED
        }
        // デバイス変更通知メッセージ
        private const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// Bundled firmware package. The same bytes go to CreateUpgrader in the timer, only to read
        /// PackageVersion, and again in UpgradePen for the real upgrade.
        /// </summary>
        private static byte[] firmware = Resources._985123_livepen2T_firmware_upgrade_1_7_3_2;
        /// <summary>
        /// Provides the connection test, the pen ID and the pen's current firmware version used by
        /// the timer and by setModeConnecting.
        /// </summary>
        private PenControl clsPenControl = new PenControl();
        /// <summary>
        /// Serialises DebugPrintLog writes, so log lines from the UI thread and the update Task
        /// cannot interleave in the file.
        /// </summary>
        private static ReaderWriterLock fileLock = new ReaderWriterLock();
        /// <summary>
        /// ID of the pen last upgraded successfully. setModeConnecting skips the version check and
        /// keeps the button disabled while this same pen stays connected.
        /// </summary>
        private string strUpdatedPenId = string.Empty;  // 最後に更新したペンのID
        /// <summary>
        /// Shared mode flag. UPDATING blocks timer ticks, and CONNECTING stops ticks from
        /// re-reading versions.
        /// </summary>
        private LORVOLIN_TOUCH_PEN_STATUS currentPenStatus = LORVOLIN_TOUCH_PEN_STATUS.PEN_STATUS_NOTHING;
        /// <summary>
        /// Base path only. DebugPrintLog appends an underscore, the Windows user name and ".txt".
        /// </summary>
        private static string logFileName = @"C:\Users\Public\Documents\PenFirmwareUpdate" ;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormFWUpdate()
        {
            // Must run first, since every line below touches controls that it creates.
            InitializeComponent();
            
            // Resourcesから文言を取得
            lbsNoticeStrings.Text   = Resources.ResourceManager.GetString("FORM_NOTICE_MSG");
            lbsCurrentVer.Text      = Resources.ResourceManager.GetString("CURRENT_VERSION_LABEL");
            lbcUpdateVer.Text       = Resources.ResourceManager.GetString("NEW_VERSION_LABEL");
            btnUpdate.Text          = Resources.ResourceManager.GetString("UPDATE_BUTTON_DISPLAY");
            lbsNote.Text            = Resources.ResourceManager.GetString("NOTICE_LABEL");

            // 矢印
            // 画像作成用領域の確保
            Bitmap bmp = new Bitmap(pcbArrow.Width, pcbArrow.Height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp);
            Pen pen = new Pen(Color.DarkBlue, 20);
            pen.EndCap = LineCap.ArrowAnchor;  //矢印付き
            // Draws a 20-pixel dark blue vertical line down the middle of the 100x50 picture box,
            // with an arrow cap at its lower end, so the arrow points downward.
            g.DrawLine(pen, 50, 0, 50, 50);   // 直線の描画
            // The pen and the Graphics are released at once, but the bitmap is not, because the
            // picture box keeps displaying it.
            pen.Dispose();
            g.Dispose();
            pcbArrow.Image = bmp;

            //10パーセントで0と表示
            lblProgress.Visible = true;

            //初期ボタン状態は押下不可
            btnUpdate.Enabled = false;

            // 初期状態設定
            pbUpdate.Minimum = 0;
            // アップデートできれば100％にする
            pbUpdate.Maximum = 100;
            // The mode letter, percentage and counter labels exist for diagnosis and stay hidden
            // in normal use.
            lblMode.Visible = false;
            lblProgress.Visible = false;
            lblDeviceChangeCount.Visible = false;

            // USB接続状態監視開始
            timerUsbConnection.Enabled = true;
        }

        /// <summary>
        /// 現在のバージョンの書き込み
        /// </summary>
        /// <param name="value">設定する値</param>
        private void writeCurrentVersion(string value)
        {
            // This label text is also the "from" input to checkFirmwareVersion in
            // setModeConnecting, so it must hold a dotted version before that method runs.
            lbCurrentVersion.Text = value;
        }

        /// <summary>
        /// アップデートのバージョンの書き込み
        /// </summary>
        /// <param name="value">設定する値</param>
        private void writeUpdateVersion(string value)
        {
            // This label text is the "to" input to checkFirmwareVersion. It is set from
            // PackageVersion in both the timer and UpgradePen.
            lbUpdateVersion.Text = value;
        }

        /// <summary>
        /// 状態を「アップデート中」にする。
        /// </summary>
        private void setModeFWUpdating()
        {
            // Disables the button first, so a second click cannot start a second upgrade Task.
            btnUpdate.Enabled = false;

            pbUpdate.Value = 0;
            // Hides the window's close box, so the form cannot be closed while the pen is being
            // written.
            this.ControlBox = false;
            lblProgress.Text = "0%";

            lblMode.Text = "U";

            // From here on, timerUsbConnection_Tick returns at once, so device-change messages
            // caused by the pen during the upgrade do not disturb the form.
            currentPenStatus = LORVOLIN_TOUCH_PEN_STATUS.PEN_STATUS_UPDATING;
        }

        /// <summary>
        /// 状態を「完了」にする。
        /// </summary>
        private void setModeFinish()
        {
            btnUpdate.Enabled = false;
            // Gives the close box back after success or failure alike, since UpgradePen calls this
            // on every path except when the pen has no upgrader.
            this.ControlBox = true;

            lblMode.Text = "F";

            currentPenStatus = LORVOLIN_TOUCH_PEN_STATUS.PEN_STATUS_UPDATE_FINISHING;
            // Repaints at once, so the final state shows before UpgradePen opens its message box.
            this.Refresh();
        }

        /// <summary>
        /// 状態を「未接続」にする。
        /// </summary>
        private void setModeWaitForConnect()
        {
            // Runs when no pen or more than one pen is connected; it clears both versions and
            // leaves the button disabled.
            btnUpdate.Enabled = false;

            pbUpdate.Value = 0;

            //初期表示
            lbUpdateVersion.Text = "-";
            lbCurrentVersion.Text = "-";

            lblMode.Text = "W";

            // NOTHING is neither UPDATING nor CONNECTING, so the next tick with a pen present
            // reads versions again.
            currentPenStatus = LORVOLIN_TOUCH_PEN_STATUS.PEN_STATUS_NOTHING;
        }

        /// <summary>
        /// 状態を「接続中」にする。
        /// </summary>
        private void setModeConnecting()
        {
            pbUpdate.Value = 0;

            lblMode.Text = "C";

            // Set before the version check; later ticks return early in this state, so versions
            // are not re-read until the pen disconnects or an update fails.
            currentPenStatus = LORVOLIN_TOUCH_PEN_STATUS.PEN_STATUS_CONNECTING;

            // アップデート対象ペンであればアップデート可能とする
            if (strUpdatedPenId != clsPenControl.getPenID())
            {
                strUpdatedPenId = string.Empty;

                // FWのバージョンチェック
                switch (checkFirmwareVersion(lbCurrentVersion.Text, lbUpdateVersion.Text))
                {

                case PEN_FIRMWARE_VERSION_CHECK.VERSION_NEWER:    // ペンのFWのバージョンが新しい
                    btnUpdate.Enabled = true;
                    break;
                case PEN_FIRMWARE_VERSION_CHECK.VERSION_OLDER:    // ペンのFWのバージョンが古い
                    btnUpdate.Enabled = false;
                    MessageBox.Show(Resources.ResourceManager.GetString("VERSION_CHECK_OLD_MSG")
                                        , Application.ProductName
                                        , MessageBoxButtons.OK
                                        , MessageBoxIcon.Warning);
                    break;
                case PEN_FIRMWARE_VERSION_CHECK.VERSION_SAME:    // ペンのFWのバージョンが同じ
                    btnUpdate.Enabled = false;
                    MessageBox.Show(Resources.ResourceManager.GetString("VERSION_CHECK_SAME_MSG")
                                        , Application.ProductName
                                        , MessageBoxButtons.OK
                                        , MessageBoxIcon.Warning);
                    break;
                // Reached for VERSION_UNSUPPORTED. The button's enabled state is left as it was.
                default:    // それ以外
                    MessageBox.Show(Resources.ResourceManager.GetString("VERSION_CHECK_UNDEFINED_MSG")
                                        , Application.ProductName
                                        , MessageBoxButtons.OK
                                        , MessageBoxIcon.Warning);
                    break;
                }
            }
        }

        //---------------------------------------------------------------------
        // delegete
        delegate void D_setMode();
        /// <summary>
        /// Signatures for Control.Invoke, so the update Task can run these UI setters on the form's
        /// thread.
        /// </summary>
        delegate void D_setTextProgress(string value);
        /// <summary>
        /// テキスト描画プログレス
        /// </summary>
        /// <param name="value">表示する文字列</param>
        private void setTextProgress(string value)
        {
            // Called only through Invoke from OnPenProgress.
            lblProgress.Text = value;
        }

        // プログレスバー
        delegate void D_setProgressBar(int value);
        /// <summary>
        /// プログレスバー描画
        /// </summary>
        /// <param name="value">設定する値</param>
        private void setProgressBar(int value)
        {
            // 0～100に収める
            if (value < pbUpdate.Minimum) value = pbUpdate.Minimum;
            // The bar's maximum is 100, so the bar matches the percentage shown on the label;
            // only values outside that range are clamped.
            if (value > pbUpdate.Maximum) value = pbUpdate.Maximum;

            pbUpdate.Value = value;
            // Forces an immediate repaint, so the bar moves even while progress events arrive in
            // quick succession.
            this.Refresh();
        }

        /// <summary>
        /// アップデートの進行状態通知を行うイベントハンドラ
        /// </summary>
        /// <param name="pen">アップデート中のペン</param>
        /// <param name="percent">進行状態の数値（０～１００）</param>
        public void OnPenProgress(IPen pen, int percent)
        {
            try
            {
                // Called on the upgrade Task's thread; Invoke blocks until each setter has run on
                // the UI thread.
                lblProgress.Invoke(
                    new D_setTextProgress(setTextProgress), new object[] { percent.ToString() + " %" });
                pbUpdate.Invoke(
                    new D_setProgressBar(setProgressBar), new object[] { percent });
            }
            catch (Exception e)
            {
                OutputErrorMessageBox(e);
            }
        }

        // ペンアップデート
        private void UpgradePen(IPen pen, byte[] firmwarePackage)
        {
            try
            {
                // If the pen has no upgradeable interface, or no upgrader is created, the method
                // returns without changing the mode, and no message is shown.
                IPenUpgradeable penUpgradeable = pen.PenUpgradeable;
                if (penUpgradeable != null)
                {
                    // Create IPenUpgrader, write Firmware package to temporary storage in pen
                    IPenUpgrader penUpgrader = penUpgradeable.CreateUpgrader(firmwarePackage);
                    if (penUpgrader != null)
                    {
                        // Shows the package version actually being written.
                        lbUpdateVersion.Invoke(
                            new D_setTextProgress(writeUpdateVersion), new object[] { penUpgrader.PackageVersion });

                        //OnProgress methodにアップデートの進行状態を通知する.
                        penUpgrader.Progress += new ApiProgressDelegate(OnPenProgress);

                        // ペン内のデータを削除する
                        if (pen is IPenStrokes)
                        {
                            // Stored pen data is wiped before the upgrade: strokes if the pen
                            // supports them, otherwise the whole memory.
                            pen.PenStrokes.RemoveStrokes();
                        }
                        else if (pen is IPenMaintenance)
                        {
                            pen.PenMaintenance.ClearMemory();
                        }

                        // Original OnlyUpgrade() Function
                        penUpgrader.Upgrade();

                        // 次は実行させない
                        strUpdatedPenId = clsPenControl.getPenID();

                        // 進行状態通知を停止する.D
                        penUpgrader.Progress -= new ApiProgressDelegate(OnPenProgress);

                        // ペンの動作状態をファームウェアのバージョンに更新する
                        pen.PenMaintenance.FactoryReset();

                        // Reached only after Upgrade and FactoryReset have returned. The progress
                        // handler is attached before Upgrade so that it receives every progress
                        // event. The pen ID is stored before the reset, so this pen is not offered
                        // again when it reconnects.
                        btnUpdate.Invoke(new D_setMode(setModeFinish));

                        MessageBox.Show(Resources.ResourceManager.GetString("UPDATE_SUCCESS_MSG")
                                            , Application.ProductName
                                            , MessageBoxButtons.OK);
                    }
                }
            }
            catch (PenException e)
            {
                // On any failure the form still moves to finish mode, but strUpdatedPenId keeps
                // its old value, so a reconnect repeats the version check.
                btnUpdate.Invoke(new D_setMode(setModeFinish));
                OutputUpdateErrorMessageBox(e);
            }
            catch (Exception e)
            {
                btnUpdate.Invoke(new D_setMode(setModeFinish));
                OutputUpdateErrorMessageBox(e);
            }
        }

        /// <summary>
        /// Returns true for two or more pens, and also switches to waiting mode and shows a
        /// warning. Zero or one pen returns false with no side effect.
        /// </summary>
        private bool isMoreThenOnePen(IPen[] pens)
        {
            bool bRet = false;
            // 接続しているペンが１本を超えていたら危険なのでエラーで返す
            if (1 < pens.Length)
            {
                bRet = true;

                setModeWaitForConnect();

                MessageBox.Show(Resources.ResourceManager.GetString("SOME_PEN_ERROR_MSG")
                                    , Application.ProductName
                                    , MessageBoxButtons.OK
                                    , MessageBoxIcon.Warning);
            }
            return bRet;
        }

        /// <summary>
        /// アップデート前にAC電源の接続を確認する
        /// </summary>
        private bool checkPreviewUpdate()
        {
            // Only Online passes. Offline and Unknown both block the update. Where the platform
            // cannot report the power line (Mono), the check cannot be made and the update goes on.
            PowerLineStatus powerLineStatus;
            try {
                powerLineStatus = SystemInformation.PowerStatus.PowerLineStatus;
            } catch( NotImplementedException ) {
                return true;
            }
            if( powerLineStatus != PowerLineStatus.Online ) {
                MessageBox.Show(Resources.ResourceManager.GetString("NOT_CONNECT_AC_MSG")
                                    , Application.ProductName
                                    , MessageBoxButtons.OK
                                    , MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// ペンのアップデート
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // The power check comes before any mode change, so a refusal leaves the form exactly
            // as it was.
            if(checkPreviewUpdate() == false )
            {
                return;
            }
            
            // 実行モード
            setModeFWUpdating();

            // The upgrade runs on a Task so the UI thread stays free to process the Invoke calls
            // that report progress.
            Task task = new Task(() =>
            {
                PenManager manager = null;
                IPen[] enumeratedPens;
                manager = new PenManager();

                //ペンを列挙
                try
                {
                    // Only the first enumerated pen is upgraded. If none is found, indexing
                    // element 0 throws, and the exception is caught below.
                    enumeratedPens = manager.EnumeratePens();

                    // 接続している指示器をアップデートする
                    IPen enumeratedPen = enumeratedPens[0];

                    // Gets the pen upgrader on this thread.
                    UpgradePen(enumeratedPen, firmware);

                    // 処理中のオブジェクをを明示的に破棄する http://msdn.microsoft.com/ja-jp/library/b1yfkh5e.aspx
                    enumeratedPen = null;
                }
                catch (PenException ex)
                {
                    OutputErrorMessageBox(ex);
                    // Reached for enumeration or indexing errors; UpgradePen handles its own
                    // exceptions. Returning to connecting mode repeats the version check, which
                    // may enable the button again.
                    btnUpdate.Invoke(new D_setMode(setModeConnecting));
                }
                catch (Exception ex)
                {
                    OutputErrorMessageBox(ex);
                    btnUpdate.Invoke(new D_setMode(setModeConnecting));
                }
                finally
                {
                    // Releases the PenManager whether or not the upgrade succeeded.
                    manager.Dispose();
                }
            });
            task.Start();
        }
        
        /// <summary>
        /// USB接続状態変更監視用タイマー処理
        /// </summary>
        /// <remarks>
        /// USBの抜き差しイベントを丁度いいタイミングで拾えなかったため、
        /// 真に指示器が「ファイルとして認識」出来るようになる０．５秒間隔でイベント処理を行う。
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e">未使用</param>
        private void timerUsbConnection_Tick(object sender, EventArgs e)
        {
            // Disables itself first, so each arming produces exactly one check; while it is
            // pending, a burst of device messages leads to a single tick.
            timerUsbConnection.Enabled = false;

            // 処理抜け
            if (LORVOLIN_TOUCH_PEN_STATUS.PEN_STATUS_UPDATING == currentPenStatus) return;

            // パッケージが指示器であれば処理を行う
            if (clsPenControl.isConnectionPen())
            {
                PenManager manager = null;
                try
                {
                    // 操作対象ペンを取得する ※過去、指示器取得に失敗する事があったがその対応⇒
                    manager = new PenManager();
                    // A fresh PenManager is created on each tick and disposed in finally.
                    IPen[] penList = manager.EnumeratePens();
                    // 接続しているペンが１本かどうか
                    if (isMoreThenOnePen(penList))
                        return;

                    // Gets the pen upgrader on this thread.
                    // 「接続中」なら準備済みFW情報更新不要
                    if (currentPenStatus == LORVOLIN_TOUCH_PEN_STATUS.PEN_STATUS_CONNECTING)
                        return;

                    // With an empty list, this index throws, and the generic catch shows the
                    // error.
                    IPen pen = penList[0];
                    IPenUpgradeable penUpgradeable = pen.PenUpgradeable;
                    if (penUpgradeable != null)
                    {
                        // Create IPenUpgrader, write Firmware package to temporary storage in pen
                        // ここで落ちる事がある⇒同一プロセスIDで異常動作(接続パッケージを拾わない時がある)。タイマーロジックを移設して対応。
                        IPenUpgrader penUpgrader = penUpgradeable.CreateUpgrader(firmware);
                        // 最初から使える業界のバージョン表示
                        if (penUpgrader != null)
                        {
                            // Fills the package version before any update, using a throwaway
                            // upgrader.
                            writeUpdateVersion(penUpgrader.PackageVersion);
                        }
                        // 処理中のオブジェクを明示的に破棄する http://msdn.microsoft.com/ja-jp/library/b1yfkh5e.aspx
                        penUpgrader = null;
                    }
                    pen = null;
                    // The current version must be written before setModeConnecting, because that
                    // method compares the two label texts.
                    writeCurrentVersion(clsPenControl.getFirmwareVersionConnectingPen());
                    setModeConnecting();
                }
                catch (PenException ex)
                {
                    OutputErrorMessageBox(ex);
                }
                catch (Exception ex)
                {
                    OutputErrorMessageBox(ex);
                }
                finally
                {
                    manager.Dispose();
                }
            }
            else
            {
                // A missing pen also clears the displayed versions.
                setModeWaitForConnect();
            }
        }



        //---------------------------------------------------------------------
        // イベント処理等

        protected override void WndProc(ref Message m)
        {
            // ペンのUSB抜き差し
            if (WM_DEVICECHANGE == m.Msg)
            {
                // 連続した処理は好ましくないので、タイマー処理を毎回リスタートさせる
                timerUsbConnection.Enabled = true;
            }

            // Device-change messages only arm the timer; every message, including those, still
            // reaches the base handler.
            base.WndProc(ref m);
        }

        //---------------------------------------------------------------------
        // ユーティリティ

        /// <summary>
        /// FWバージョンの比較を行う
        /// </summary>
        /// <param name="from">比較元</param>
        /// <param name="to">比較先</param>
        private static PEN_FIRMWARE_VERSION_CHECK checkFirmwareVersion(string from, string to)
        {
            char[] splitter = { '.' };
            string[] fromVersions = from.Split(splitter);
            string[] toVersions = to.Split(splitter);

            // 桁数が違う場合
            if (fromVersions.Length != toVersions.Length)
            {
                return PEN_FIRMWARE_VERSION_CHECK.VERSION_UNSUPPORTED;
            }
            // バージョン番号が一致した場合
            else if (from == to)
            {
                // Identical strings return VERSION_SAME without parsing. Parts that are not
                // numeric and reach the loop make int.Parse throw FormatException to the caller.
                return PEN_FIRMWARE_VERSION_CHECK.VERSION_SAME;
            }

            for (int i = 0; i < fromVersions.Length; i++)
            {
                // atoiよりもparseの方が変な文字列が上った時にエラーになって分かりやすいから
                if (int.Parse(fromVersions[i]) > int.Parse(toVersions[i]))
                {
                    return PEN_FIRMWARE_VERSION_CHECK.VERSION_OLDER;
                }
                else if (int.Parse(fromVersions[i]) < int.Parse(toVersions[i]))
                {
                    return PEN_FIRMWARE_VERSION_CHECK.VERSION_NEWER;
                }
            }

            // Reached only when every part parses equal but the strings differ, for example "1.07"
            // against "1.7".
            return PEN_FIRMWARE_VERSION_CHECK.VERSION_NEWER;
        }

        /// <summary>
        /// アップデート中の例外をMessageBox表示する
        /// </summary>
        /// <param name="e">例外</param>
        private static void OutputUpdateErrorMessageBox(Exception e)
        {
            // The fixed failure text, a blank line, then the exception's message.
            MessageBox.Show(Resources.ResourceManager.GetString("UPDATE_FAILE_MSG") + System.Environment.NewLine + System.Environment.NewLine + e.Message
                                , Application.ProductName
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Error);
        }
        /// <summary>
        /// アップデート中の例外をMessageBox表示する
        /// </summary>
        /// <param name="e">例外</param>
        private static void OutputUpdateErrorMessageBox(PenException e)
        {
            // Chosen over the Exception overload whenever the argument's static type is
            // PenException; its output is identical.
            MessageBox.Show(Resources.ResourceManager.GetString("UPDATE_FAILE_MSG") + System.Environment.NewLine + System.Environment.NewLine + e.Message
                                , Application.ProductName
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Error);
        }

        /// <summary>
        /// 例外をMessageBox表示する
        /// </summary>
        /// <param name="e">例外</param>
        private static void OutputErrorMessageBox(Exception e)
        {
            // Shows only the exception's message, with no fixed prefix.
            MessageBox.Show(e.Message
                                , Application.ProductName
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Error);
        }
        /// <summary>
        /// 例外をMessageBox表示する
        /// </summary>
        /// <param name="e">例外</param>
        private static void OutputErrorMessageBox(PenException e)
        {
            MessageBox.Show(e.Message
                                , Application.ProductName
                                , MessageBoxButtons.OK
                                , MessageBoxIcon.Error);
        }

        /// <summary>
        /// デバグログ出力（リリース版では削除される）
        /// </summary>
        /// <param name="title">表題</param>
        /// <param name="value">値</param>
        [Conditional("DEBUG")]
        private static void DebugPrintLog(string title, string value)
        {
            // Waits without limit for exclusive access; the finally block always releases it.
            fileLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // The writer opens in append mode with Shift_JIS encoding. Each line gets a
                // timestamp whose pattern joins month and day with no separator.
                StreamWriter streamWriter = new StreamWriter(logFileName + "_" + Environment.UserName + ".txt"
                                                                , true
                                                                , Encoding.GetEncoding("shift_jis"));
                if (null != streamWriter)
                {
                    streamWriter.Write(DateTime.Now.ToString("[yyyy.MMdd HH:mm:ss.fff]")
                                            + title
                                            + " : "
                                            + value
                                            + System.Environment.NewLine);
                    // Any failure to open or write is swallowed, so logging can never interrupt
                    // the update flow.
                    streamWriter.Close();
                    streamWriter = null;
                }
            }
            catch
            {
                // NOP
            }
            finally
            {
                // Released even after a swallowed exception; otherwise the next log call would
                // wait forever.
                fileLock.ReleaseWriterLock();
            }
        }
    }
}
