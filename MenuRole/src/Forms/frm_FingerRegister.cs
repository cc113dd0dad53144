/*
 * Lets an operator connect a fingerprint sensor and enroll a fingerprint for the user whose number
 * the constructor stores in the user box's Tag. Loading the form, or pressing connect, runs a
 * background worker that restarts the engine on the UI thread, creates an in-memory template cache
 * and attaches the image, feature and enroll handlers. On success, every stored template from
 * B_Login is loaded into that cache. Register starts an enrollment, and the engine then raises
 * OnFeatureInfo after each press and OnEnroll when done. OnEnroll matches the merged template
 * against the cache and, if it is new, writes it to the database and then adds it to the cache
 * under the returned ID. fpcHandle is shared by all of these and is replaced whenever the cache is
 * rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.ComponentModel;
using MenuRole.BLL;
using MenuRole.Model;
using MenuRole.Forms;
using MenuRole.Common;
using FilesOperation;
using AxZKFPEngXControl;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.Data.Common;

namespace MenuRole.Forms
{
    public partial class frm_FingerRegister : frm_template
    {
        /// <summary>
        /// Raised after a fingerprint is stored in both the database and the cache, so a subscriber
        /// can refresh its own view; it is skipped when nobody subscribes.
        /// </summary>
        public delegate void delAddUserFinger();
        public event delAddUserFinger EAddUserFinger;

        /// <summary>
        /// Created only on load when the config dictionary is non-empty; enrollment and template
        /// loading return early while it is null.
        /// </summary>
        B_Login b_Login;

        DataTable dtRegedFingerTemp;
        /// <summary>
        /// Keyed by stored fingerprint ID with the template string as value; rebuilt from scratch
        /// each time templates are fetched so the cache reload sees only current rows.
        /// </summary>
        Dictionary<int, string> dicRegedFingerTemp = new Dictionary<int, string>();
        /// <summary>
        /// Handle of the engine's template cache, set when the engine starts and replaced each time
        /// the cache is rebuilt; every lookup and add goes through it.
        /// </summary>
        int fpcHandle;
        /// <summary>
        /// Takes only the configuration and language tables, so no user is filled in.
        /// </summary>
        public frm_FingerRegister(Dictionary<string, string> dicConfig, Dictionary<string, Hashtable> dicLangs)
        {
            InitializeComponent();
            this.dicConfig = dicConfig;
            dicLanguages = dicLangs;
        }
        /// <summary>
        /// The Tag holds the bare user number that is saved with the fingerprint, while the visible
        /// text joins number and name, e.g. 1001 and Admin show as 1001-Admin.
        /// </summary>
        public frm_FingerRegister(Dictionary<string, string> dicConfig, Dictionary<string, Hashtable> dicLangs
            , string UserNo, string UserName)
        {
            InitializeComponent();
            this.dicConfig = dicConfig;
            dicLanguages = dicLangs;
            txtUserNo.Text = UserNo + "-" + UserName;
            txtUserNo.Tag = UserNo;
           
        }
   
        private void frm_FingerRegister_Load(object sender, EventArgs e)
        {
            try
            {
                // Without configuration nothing connects: the sensor stays idle and both the
                // business object and the register flag stay unset.
                if (dicConfig != null && dicConfig.Count > 0)
                {               
                    b_Login = new B_Login(dicConfig);
                    // Set before the sensor starts so image frames are drawn once the handlers
                    // attach.
                    Mtd.IsFingerRegister = true;
                    InitLoadSensor();                    
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void frm_FingerRegister_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops the engine when the form closes so the sensor is released.
            axZKFPEngX1.EndEngine();
        }
        //设备连接
        private void btnConnectSensor_Click(object sender, EventArgs e)
        {
            try
            {               
                InitLoadSensor();                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //登记指纹开始
        private void btnRegister_Click(object sender, EventArgs e)
        {
            try
            {
                // Any enrollment already in progress is cancelled first, so a new run starts
                // counting presses from the beginning.
                if (axZKFPEngX1.IsRegister)
                {
                    axZKFPEngX1.CancelEnroll();
                }
                // The press count must be set before BeginEnroll; the same count fills the prompt,
                // e.g. 3 asks for three presses.
                axZKFPEngX1.EnrollCount = Mtd.EnrollCount;
                axZKFPEngX1.BeginEnroll();
                string strMsg = GetWordByCode("W1182", "指纹登记开始,请按压{0}次指纹");
                lblMsg.Text = string.Format(strMsg, Mtd.EnrollCount);
                // Stays disabled until OnEnroll finishes, so a second enrollment cannot start
                // mid-run.
                btnRegister.Enabled = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void axZKFPEngX1_OnImageReceived(object sender, IZKFPEngXEvents_OnImageReceivedEvent e)
        {
            try
            {
                if (!Mtd.IsFingerRegister)
                {
                    return;
                }
                // Only frames arriving while this form is the active finger-register screen are
                // drawn; the raw frame is painted straight onto the picture box's device context
                // at the sensor's own image size, and the device context is released afterwards.
                using (System.Drawing.Graphics graphics = pictureBox1.CreateGraphics())
                {
                    IntPtr hdcPtr = graphics.GetHdc();
                    Int32 hdc = hdcPtr.ToInt32();
                    axZKFPEngX1.PrintImageAt(hdc, 0, 0, axZKFPEngX1.ImageWidth, axZKFPEngX1.ImageHeight);
                    graphics.ReleaseHdc(hdcPtr);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void axZKFPEngX1_OnFeatureInfo(object sender, IZKFPEngXEvents_OnFeatureInfoEvent e)
        {
            try
            {
                // Feature events outside an enrollment are ignored.
                if (!axZKFPEngX1.IsRegister)
                {
                    return;
                }                
                lblMsg.Text = "";
                string strMsg = string.Empty;
                // The quality threshold is reapplied from Mtd on every press.
                axZKFPEngX1.LowestQuality = Mtd.LowestQuality;
                // A quality result of zero counts as an accepted press; any other value replaces
                // the progress text with the poor-quality message.
                if (e.aQuality == 0)
                {
                    // EnrollIndex - 1 presses are still needed: with three presses required and
                    // EnrollIndex at 2, this shows 3 - (2 - 1) = 2 made and 1 still needed.
                    strMsg = string.Format(GetWordByCode("W1183", "已登记{1}次,需再按指纹{2}次"),
                    axZKFPEngX1.EnrollCount, (axZKFPEngX1.EnrollCount - (axZKFPEngX1.EnrollIndex - 1)), (axZKFPEngX1.EnrollIndex - 1).ToString());
                }
                else
                {
                    strMsg = GetWordByCode("W1176", "当前指纹质量不合格");
                }

                lblMsg.Text = strMsg;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void axZKFPEngX1_OnEnroll(object sender, IZKFPEngXEvents_OnEnrollEvent e)
        {
            try
            {
                // Without the business object the result cannot be stored, so the event is dropped
                // and the register button stays disabled.
                if (b_Login == null)
                {
                    return;
                }
                lblMsg.Text = "";
                // A false result means the presses did not match; the count in the message comes
                // from Mtd, not from the engine.
                if (e.actionResult == false)
                {
                    MessageBox.Show(string.Format(GetWordByCode("W1184", "登记失败,{0}次登记的指纹不一致"), Mtd.EnrollCount));
                }
                else
                {
                    // The template is fetched as a string for engine version "10", matching the
                    // version set when the engine starts, and is both stored and added to the
                    // cache in this form.
                    string sTemplate = axZKFPEngX1.GetTemplateAsStringEx("10");
                    if (sTemplate.Length>0)
                    {
                        int ifpid = IdentificationInFPCacheDB(fpcHandle, sTemplate);
                        // -1 means no cached template matched, including when the lookup itself
                        // threw; any other value is the matching fingerprint ID.
                        if (ifpid == -1)
                        {
                            UserFingerModel ufm = new UserFingerModel();
                            ufm.UserNo = txtUserNo.Tag.ToString();
                            ufm.FingerTemplate = sTemplate;
                            ufm.Notes = txtNotes.Text.Trim();
                            int id = 0;
                            // The database insert runs before the cache add so the ID it returns
                            // can key the new cache entry; if the insert fails, the cache add is
                            // skipped.
                            bool blnOk = b_Login.AddUserFinger(ufm,ref id);
                            bool blnCacheOk = blnOk && AddRegTemplateStrToFPCacheDB(fpcHandle, id, sTemplate);
                            if (blnOk && blnCacheOk)
                            {
                                // Notes are cleared only after a fully successful save, so a
                                // failed attempt keeps what was typed.
                                txtNotes.Text = "";
                                if (EAddUserFinger != null)
                                {
                                    EAddUserFinger();
                                }
                                MessageBox.Show(GetWordByCode("W1185", "登记成功"));
                            }
                            else
                            {
                                MessageBox.Show(GetWordByCode("W1186", "登记失败"));
                            }
                        }
                        else
                        {
                            // The matched ID is mapped back to its owner so the message can name
                            // who already holds this fingerprint.
                            string userNo = b_Login.GetUserByFingerFPID(ifpid);
                            MessageBox.Show(string.Format(GetWordByCode("W1187", "当前指纹已登记,用户编号[{0}],指纹编号[{1}]"), userNo, ifpid));
                        }
                    }
                    else
                    {
                        MessageBox.Show(GetWordByCode("W1188", "登记失败,指纹模板为空"));
                    }
                }
                // Re-enabled after every finished enrollment; an exception jumps past this line to
                // the catch.
                btnRegister.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //设备初始化
        void InitLoadSensor()
        {
            try
            {
                bool blnSensorConnect = false;
                lblMsg.Text = "";
                // The connection result is captured in the local flag so the completion handler
                // can read it after the worker finishes.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler((send, args) =>
                {
                    // 读头控件在界面线程上初始化并挂接事件
                    blnSensorConnect = (bool)axZKFPEngX1.Invoke(new Func<bool>(FingerSensorConnect));
                });
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((send, args) =>
                {
                    // The form may have closed before the worker finishes; without a handle Invoke
                    // would throw, so the UI update and template load are skipped.
                    if (this != null && this.IsHandleCreated)
                    {
                        this.Invoke(new Action(() =>
                        {
                            if (!blnSensorConnect)
                            {
                                lblMsg.Text = GetWordByCode("W1174", "指纹设备连接失败");
                                btnConnectSensor.Enabled = true;
                                btnRegister.Enabled = false;
                                return;
                            }
                            lblMsg.Text = GetWordByCode("W1173", "指纹设备连接成功");
                            btnConnectSensor.Enabled = false;
                            btnRegister.Enabled = true;
                        }));
                        // Stored templates are loaded only after a successful connection, since
                        // the cache handle exists only then.
                        if (!blnSensorConnect)
                        {
                            return;
                        }
                        GetRegedFingerTemp();
                        AddAllRegTemplateToFPCacheDB(dicRegedFingerTemp);
                    }
                    // The worker disposes itself after completing, whether or not the handle check
                    // passed.
                    worker.Dispose();
                });
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        void GetRegedFingerTemp()
        {
            try
            {
                if (b_Login == null)
                {
                    return;
                }
                // A new dictionary replaces the old one so deleted fingerprints do not linger.
                dicRegedFingerTemp = new Dictionary<int, string>();
                // An empty filter is passed, and the returned rows are read by their FingerFPID
                // and FingerTemplate columns.
                dtRegedFingerTemp = b_Login.GetUserFingers("");
                if (dtRegedFingerTemp.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtRegedFingerTemp.Rows)
                    {
                        // A FingerFPID that appears twice makes Add throw, which stops the load at
                        // that row and shows the error.
                        dicRegedFingerTemp.Add(Convert.ToInt32(dr["FingerFPID"].ToString()) ,
                            dr["FingerTemplate"].ToString());
                    }                   
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //指纹设备连接
        bool FingerSensorConnect()
        {
            bool blnOk = false;
            try
            {

                // Any running engine is stopped first so reconnecting starts clean.
                axZKFPEngX1.EndEngine();
                axZKFPEngX1.FakeFunOn =1;

                // Zero from InitEngine means the sensor started; anything else shuts the engine
                // down again and reports failure.
                int iFPInitResAll = axZKFPEngX1.InitEngine();               
                if (iFPInitResAll == 0)
                {
                    // The engine version is set before the cache is created and before any
                    // template is fetched or decoded.
                    axZKFPEngX1.FPEngineVersion = "10";
                    fpcHandle = axZKFPEngX1.CreateFPCacheDB();
                    // Handlers are attached only after a successful start, so images and enroll
                    // results arrive only from a running engine.
                    axZKFPEngX1.OnImageReceived += new AxZKFPEngXControl.IZKFPEngXEvents_OnImageReceivedEventHandler(this.axZKFPEngX1_OnImageReceived);
                    axZKFPEngX1.OnFeatureInfo += new AxZKFPEngXControl.IZKFPEngXEvents_OnFeatureInfoEventHandler(this.axZKFPEngX1_OnFeatureInfo);
                    axZKFPEngX1.OnEnroll += new AxZKFPEngXControl.IZKFPEngXEvents_OnEnrollEventHandler(this.axZKFPEngX1_OnEnroll);
                    blnOk = true;
                }
                else
                {
                    axZKFPEngX1.EndEngine();
                    blnOk = false;
                }
            }
            catch
            {
                // Exceptions from the control count as a failed connection rather than reaching
                // the caller.
                blnOk = false;
            }
            return blnOk;
        }

        bool AddAllRegTemplateToFPCacheDB(Dictionary<int,string> dicFingerTemp)
        {
            bool blnOk = false;
            try
            {
                // Frees the cache and creates a new one before reloading so rebuilt contents match
                // the database; loading stops at the first template the engine rejects and returns false.
                axZKFPEngX1.FreeFPCacheDB(fpcHandle);
                fpcHandle = axZKFPEngX1.CreateFPCacheDB();
                foreach (int keyFpid in dicFingerTemp.Keys)
                {
                    // With an empty dictionary the loop never runs and blnOk stays false, even
                    // though the new empty cache exists.
                    blnOk = AddRegTemplateToFPCacheDB(fpcHandle, keyFpid, dicFingerTemp[keyFpid]);
                    if (!blnOk)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged rather than shown, and the result reached so far is returned.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ErrorDataML);
                return blnOk;
            }
            return blnOk;
        }

        bool AddRegTemplateToFPCacheDB(int fpcHandle,int FPID,string sRegTemplate)
        {
            bool blnOk = false;
            try
            {
                // Stored templates are strings and are decoded before being added; only a return
                // of 1 counts as success.
                blnOk = axZKFPEngX1.AddRegTemplateToFPCacheDB(fpcHandle, FPID,
                    axZKFPEngX1.DecodeTemplate1(sRegTemplate)) == 1;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ErrorDataML);
                return blnOk;
            }
            return blnOk;
        }

        bool AddRegTemplateStrToFPCacheDB(int fpcHandle, int FPID, string sRegTemplate)
        {
            bool blnOk = false;
            try
            {
                // Unlike the bulk load, a newly enrolled template is added in string form without
                // decoding.
                blnOk = axZKFPEngX1.AddRegTemplateStrToFPCacheDB(fpcHandle, FPID, sRegTemplate) == 1;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ErrorDataML);
                return blnOk;
            }
            return blnOk;
        }


        /// <summary>
        /// Removes one template by ID; only a return of 1 counts as success, and any exception is
        /// logged and reported as false.
        /// </summary>
        bool RemoveRegTemplateFromFPCacheDB(int fpcHandle, int FPID)
        {
            try
            {
                return axZKFPEngX1.RemoveRegTemplateFromFPCacheDB(fpcHandle, FPID) == 1;
            }
            catch (Exception ex)
            {
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ErrorDataML);
                return false;
            }
        }

        int IdentificationInFPCacheDB(int fpcHandle, string sTemplate)
        {
            try
            {
                int iProcessedNumber = 1;
                // Both values are passed by reference with starting values 1 and 8; whatever the
                // engine writes back into them is discarded after the call.
                int iScore = 8;

                return axZKFPEngX1.IdentificationInFPCacheDB(fpcHandle, axZKFPEngX1.DecodeTemplate1(sTemplate),
                    ref iScore, ref iProcessedNumber);
            }
            catch (Exception ex)
            {
                // Errors are logged and reported as -1, the same value the caller treats as no
                // match.
                Log.GetIns().WriteErrorLog(ex, Log.LogType.ErrorDataML);
                return -1;
            }
        }

    }
}
