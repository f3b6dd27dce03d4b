using Client.QPY;
using Client.QPY.BLL;
using Client.QPY.CC301;
using Client.QPY.Cmd;
using Client.QPY.Forms;
using Fleck;
using Newtonsoft.Json.Linq;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using XFrame.Data;
using XFrame.Json;
using XFrame.Util;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Web;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Net.Http;

namespace JalnoVan
{
    public class FrmMain : Form
    {
        private const int WM_SYSCOMMAND = 0x0112;//是Windows操作系统在和用户程序交互的过程中经常会用的一个消息
        private const int SC_CLOSE = 0xF060;
        private const int SC_MINIMIZE = 0xF020;
        private const int SC_MAXIMIZE = 0xF030;
        private const int SC_NORMAL = 0xF120;
        private const int SW_NORMAL = 1;
        /// <summary>
        /// One notice window for the whole process: it is created on the first payment notice, then
        /// hidden and shown again with new text for each later notice.
        /// </summary>
        private static FrmNotifyForm frmNotifyForm = null;
        /// <summary>
        /// Null means no payment listener. PAYMENT_NOTIFICATION creates one only while this is
        /// null, and CLOSE_PAYMENT_NOTIFICATION sets it back to null so a later request can connect
        /// again.
        /// </summary>
        private static PaymentNotification pn = null;
        private static readonly object _printLock = new object();
        private System.ComponentModel.IContainer components = null;
        private TextBox txtmsg;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem menuQuit;
        private ToolStripMenuItem showToolStripMenuItem;
        /// <summary>
        /// Created by ServerInit and started by Start. _sockets holds the open connections and is
        /// locked on every change, because Fleck calls the socket callbacks on its own threads.
        /// </summary>
        private WebSocketServer server;
        private List<IWebSocketConnection> _sockets;
        private Printer _printer;
        private RemotePrinter rp;
        private System.Timers.Timer timer2;
        /// <summary>
        /// Login context of the last HEARTBEAT with a positive xid. All four ids stay 0 until one
        /// arrives, and call records and the login check read them.
        /// </summary>
        private int rentId;
        private int chainId;
        private int xpartsId;
        private int userId;
        /// <summary>
        /// 16660, or 26660 when a TCP listener already holds 16660; shown by ShowCookies.
        /// </summary>
        private int _port;
        private string token;

        public FrmMain()
        {
            // The menu is built before InitializeComponent. Its clear-text lambda reads txtmsg
            // only when clicked, by which time txtmsg exists.
            CreateMainMenu();
            InitializeComponent();
            _printer = new Printer();

            // The server is created and started in FrmMain_Load, not in the constructor.
            Load += FrmMain_Load;
            //添加窗体关闭事件FormClosing
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(FrmMain_FormClosing);
            //添加窗口大小变化事件
            this.SizeChanged += new EventHandler(this.FrmMain_SizeChanged);

            rp = new RemotePrinter();
            // Text raised by rp's OnReceiveEvent is appended to the log box.
            rp.OnReceiveEvent += ShowMessage;
        }

        #region 打印窗口
        /// <summary>
        /// 资源释放。
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.txtmsg = new System.Windows.Forms.TextBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuQuit = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtmsg
            // 
            this.txtmsg.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtmsg.Location = new System.Drawing.Point(0, 0);
            this.txtmsg.Multiline = true;
            this.txtmsg.Name = "txtmsg";
            this.txtmsg.Size = new System.Drawing.Size(576, 261);
            this.txtmsg.TabIndex = 0;
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "汽配云打印服务";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.ShowMainFrm_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showToolStripMenuItem,
            this.menuQuit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(108, 48);
            // 
            // showToolStripMenuItem
            // 
            this.showToolStripMenuItem.Name = "showToolStripMenuItem";
            this.showToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            this.showToolStripMenuItem.Text = "Show";
            this.showToolStripMenuItem.Click += new System.EventHandler(this.ShowMainFrm_Click);
            // 
            // menuQuit
            // 
            this.menuQuit.Name = "menuQuit";
            this.menuQuit.Size = new System.Drawing.Size(107, 22);
            this.menuQuit.Text = "Quit";
            this.menuQuit.Click += new System.EventHandler(this.menuQuit_Click);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(576, 261);
            this.Controls.Add(this.txtmsg);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "汽配云打印服务";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        #region SocketServer
        public void Start()
        {
            // Registers the callbacks for every new connection. A connection joins _sockets only
            // once its handshake completes in OnOpen.
            server.Start(socket =>
            {
                socket.OnOpen = () =>
                {
                    lock (_sockets) _sockets.Add(socket);
                    // The count is read after the lock is released, so with connections opening at
                    // once the logged number may already be out of date.
                    ShowMessage("连接成功！当前连接数：" + _sockets.Count);
                };
                socket.OnClose = () =>
                {
                    // Removal happens on both close and error. A second Remove of the same socket
                    // just returns false.
                    lock (_sockets) _sockets.Remove(socket);
                };
                socket.OnError = (e) =>
                {
                    lock (_sockets) _sockets.Remove(socket);
                    ShowMessage("服务异常！" + e.Message);
                    JLogger.Current.Error(e.Message, e);
                };
                socket.OnMessage = (message) =>
                {
                    // Each text message is handled on Fleck's thread; Receiver marshals only
                    // printing and log output to the UI thread.
                    Receiver(socket, message);
                };
            });
            ShowMessage("打印服务已成功启动！");
        }

        /// <summary>
        /// Closes the connections and the server, then builds a new one. It does not call Start, so
        /// the new server listens only after Start runs.
        /// </summary>
        public void ServerReset()
        {
            ShowMessage("重置监听服务");
            if (server != null)
                ServerClose();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            ServerInit();
        }

        public void ServerInit()
        {
            ShowMessage("启动监听服务");
            PortHelper pHelper = new PortHelper();
            _port = 16660;
            bool isuse = pHelper.portInUse(_port, PortType.TCP);//端口是否被占用
            if (isuse)
                _port = 26660;
            
            //只监听本机,其他主机不能连接
            string serverLocation = "ws://127.0.0.1:" + _port;
            server = new WebSocketServer(serverLocation, false);

            // Fleck restarts its listener after an accept error, and NoDelay sends the small
            // replies at once instead of buffering them.
            server.RestartAfterListenError = true;
            server.ListenerSocket.NoDelay = true;
            // A fresh list on each init, so a reset starts with no connections.
            _sockets = new List<IWebSocketConnection>();
        }

        public void ServerClose()
        {
            ShowMessage("关闭监听服务");
            //没有连接时也要关闭服务
            if (_sockets != null)
                lock (_sockets)
                {
                    //输出清单
                    for (var i = 0; i < _sockets.Count; i++)
                    {
                        // Closing a connection may raise its OnClose, which takes the same lock.
                        // Monitor locks are reentrant, so this cannot block the closing thread
                        // itself.
                        _sockets[i].Close();
                    }
                }
            if(server != null)
                server.Dispose();
        }

        /// <summary>
        /// Only the first connection in the list gets the data: the loop breaks after one send.
        /// With two pages open, the one that connected first receives the caller numbers.
        /// </summary>
        public void SendMsg(string data)
        {
            ShowMessage("当前连接数：" + _sockets.Count);
            if (_sockets == null || _sockets.Count == 0) return;

            //输出清单
            lock (_sockets)
                foreach (var socket in _sockets)
                {
                    socket.Send(data);
                    break;
                }
        }

        /// <summary>
        /// Logs the port, the count and each connection's cookies as JSON; any error while reading
        /// them is only logged.
        /// </summary>
        public void ShowCookies()
        {
            ShowMessage("当前端口：" + _port);
            ShowMessage("当前连接数：" + _sockets.Count);
            if (_sockets == null || _sockets.Count == 0) return;
            try
            {
                lock (_sockets)
                    for (var i = 0; i < _sockets.Count; i++)
                    {
                        ShowMessage(i + "：" + JsonUtil.ObjectToJson(_sockets[i].ConnectionInfo.Cookies));
                    }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
        }

        /// <summary>
        /// Expects a JSON object with "action" and "datas", plus "source" for PRINTWITH and
        /// xid/rid/cid/uid/tt for HEARTBEAT. A message missing either of the first two is dropped
        /// after logging, so even MAC or HEARTBEAT needs some non-empty datas.
        /// </summary>
        public void Receiver(IWebSocketConnection socket, string msg)
        {
            try
            {                
                ShowMessage(msg);
                //判断是否有效json格式
                JToken jt = JToken.Parse(msg);
                if (jt == null) { ShowMessage("不是有效数据格式，打印失败！"); }

                //执行类型
                string cmd = _c.IfNull(jt.Value<string>("action")).Trim();
                string datas = _c.IfNull(jt.Value<string>("datas"));//打印数据
                //来源页面标记(打印类型) 1:维修单据小票 2.采购入库单 3 采购订单 4 无

                if (string.IsNullOrEmpty(cmd) || string.IsNullOrEmpty(datas)) { return; }

                //执行打印
                string currentCmd = cmd.ToUpper();
                if (currentCmd == "PRINTWITH" || currentCmd == "PRINT")
                {
                    // Printing is queued to the UI thread and Receiver returns without waiting.
                    // Several print requests therefore run one after another on that thread.
                    BeginInvoke(new Action(() => {
                        switch (currentCmd)
                        {
                            case "PRINTWITH":
                                {
                                    // Source "1" to "3" puts that page's title above the text; any
                                    // other source prints the text alone.
                                    string source = _c.IfNull(jt.Value<string>("source"));
                                    _printer.ClientInfo(datas, source, 1);
                                }
                                break;
                            case "PRINT":
                                _printer.ClientInfo(datas, "", 0);
                                break;
                        }
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }));
                }
                else
                {
                    // Each branch answers only the sending socket. An action matching no branch is
                    // answered with "success".
                    if (currentCmd == "MAC")
                    {
                        string macString = new MacHelper().GetFirstMacAddress();
                        ShowMessage("MAC:" + macString);
                        // MAC and LANIP reply with the bare value, such as "AABBCCDDEEFF".
                        // CURRENTMAC and CURRENTLANIP reply with single-quoted JSON-like text such
                        // as {'action':'currentmac','mac':'AABBCCDDEEFF'}.
                        socket.Send(macString);
                    }
                    else if (currentCmd == "LANIP")
                    {
                        string lanip = MacHelper.GetFirstIPAddress();
                        ShowMessage("LANIP:" + lanip);
                        socket.Send(lanip);
                    }
                    else if (currentCmd == "CURRENTMAC")
                    {
                        string macString = new MacHelper().GetFirstMacAddress();
                        ShowMessage("CURRENTMAC:" + macString);
                        socket.Send("{'action':'currentmac','mac':'" + macString.Trim() + "'}");
                    }
                    else if (currentCmd == "CURRENTLANIP")
                    {
                        string lanip = MacHelper.GetFirstIPAddress();
                        ShowMessage("CURRENTLANIP:" + lanip);
                        socket.Send("{'action':'currentlanip','lanip':'" + lanip.Trim() + "'}");
                    }
                    else if (currentCmd == "STARTCC301")
                    {   //执行盒子监听
                        // The box is closed on another thread, and Join waits for that to finish.
                        // It is then reopened with this window's handle so its events come to
                        // DefWndProc.
                        Thread t = new Thread(() =>
                        {
                            CCHelper.monitorPhoneOpt(false, (int)this.Handle);
                        });
                        t.Start();
                        t.Join();//关闭完成后再启动
                        CCHelper.monitorPhoneOpt(true, (int)this.Handle);
                        ShowMessage("启动电话监听设备！");
                    }
                    else if (currentCmd == "HEARTBEAT")
                    {
                        // Only a positive xid replaces the stored context. rid and cid arrive
                        // Base64-encoded and go through Coder.Decrypt, while uid and tt arrive
                        // plain. For example, rid "MTIz" decodes to "123", so rentId becomes 123.
                        int chkXId = _c.ToInt(jt.Value<string>("xid"));
                        if (chkXId > 0)
                        {
                            rentId = _c.ToInt(Coder.Decrypt(jt.Value<string>("rid")));
                            chainId = _c.ToInt(Coder.Decrypt(jt.Value<string>("cid")));
                            xpartsId = chkXId;
                            userId = _c.ToInt(jt.Value<string>("uid"));
                            token = _c.IfNull(jt.Value<string>("tt"));
                        }
                    }
                    else if (currentCmd == "SPEAK") // 语音播报
                    {
                        // "text&_&server" speaks text through that server, and parts after the
                        // second are ignored. Without the separator the default server is used.
                        // Speak blocks this socket thread until playback ends.
                        if (datas.Contains("&_&"))
                        {
                            string[] results = datas.Split(new string[] { "&_&" }, System.StringSplitOptions.None);
                            Speak(results[0], results[1]);
                        }
                        else
                        {
                            Speak(datas);
                        }
                    }
                    else if (currentCmd == "REMOTEPRINTER")
                    {
                        string result = rp.PrintListen(datas);
                        ShowMessage("启动远程主机打印监听！" + result);
                    }
                    else if (currentCmd == "PAYMENT_NOTIFICATION")
                    {
                        // A second request while a listener exists is ignored, even when its datas
                        // differ.
                        if (_v.IsNull(pn))
                        {
                            pn = new PaymentNotification();
                            pn.OnReceiveEvent += ShowPayNotify;
                            string result = pn.Listen(datas);
                            ShowMessage("启动收款通知监听！" + result);
                        }
                    }
                    else if (currentCmd == "CLOSE_PAYMENT_NOTIFICATION")
                    {
                        // Stops and forgets the listener, so the next PAYMENT_NOTIFICATION
                        // connects anew.
                        if (!_v.IsNull(pn))
                        {
                            pn.StopListen();
                            pn = null;
                        }
                    }
                    else
                        socket.Send("success");
                }
            }
            catch (Exception ex)
            {
                // Any failure of a command is logged here. The connection stays open for later
                // messages.
                ShowMessage(ex.Message);
                JLogger.Current.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Callable from any thread: the append is queued to txtmsg's UI thread. The box is emptied
        /// once it holds more than 5600 characters, so it never grows far beyond that plus one
        /// line.
        /// </summary>
        public void ShowMessage(string msg)
        {
            txtmsg.BeginInvoke((Action)(() =>
            {
                if (txtmsg.TextLength > 5600)
                    txtmsg.Text = string.Empty;
                txtmsg.AppendText(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":" + msg + "\r\n");
            }));
        }

        /// <summary>
        /// msg comes from PaymentNotification as "display text&amp;_&amp;speech
        /// text&amp;_&amp;speech server". With fewer than three parts the indexing throws, and
        /// PaymentNotification logs it.
        /// </summary>
        public void ShowPayNotify(string msg)
        {
            string[] results = msg.Split(new string[] { "&_&" }, System.StringSplitOptions.None);
            // Runs on the broker's thread, so the speech plays before the window appears, and the
            // UI stays responsive meanwhile.
            Speak(results[1], results[2]);//语音播报,不占用界面线程
            // Invoke waits for the UI thread, so the broker's callback returns only after the
            // window is shown.
            this.Invoke((Action)(() => {
                if (!_v.IsNull(frmNotifyForm))
                {
                    // An existing window is hidden first and then shown again at the lower right
                    // with the new text.
                    frmNotifyForm.CloseWin();
                }
                else
                {
                    frmNotifyForm = new FrmNotifyForm();
                }
                lock (frmNotifyForm)
                {
                    frmNotifyForm.ShowMessage = results[0];
                    frmNotifyForm.ShowWin();
                }
            }));
        }

        /// <summary>
        /// Shared call state between box events. CurrentPhone is set by caller id or dialling,
        /// CurrentFile by hook off, and State becomes true on caller id, remote hook and ring back,
        /// false on a missed call or busy tone.
        /// </summary>
        public string CurrentPhone { get; set; }
        /// <summary>
        /// 1 after a caller id, -1 after a dial tone or ring back.
        /// </summary>
        public int InOut { get; set; }
        public bool State { get; set; }
        public string CurrentFile { get; set; }
        #endregion
        #region 电话录音盒子

        /// <summary>
        /// 重写WndProc虚方法 
        /// </summary>
        /// <param name="m"></param>
        protected override void DefWndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                #region 实现防止窗口闪烁
                // Messages with this code are answered with 1 and never reach the base handler.
                case 0x000F:
                    m.Result = (IntPtr)1;
                    return;
                #endregion

                #region 电话录音盒子消息处理
                // The box posts its events to the window given to SetEventWindow. LParam points to
                // a TBriEvent_Data, which is copied into a managed struct here.
                case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_MESSAGE:
                    Client.QPY.CC301.BriSDKLib.TBriEvent_Data data = (Client.QPY.CC301.BriSDKLib.TBriEvent_Data)Marshal.PtrToStructure(m.LParam, typeof(Client.QPY.CC301.BriSDKLib.TBriEvent_Data));
                    string str = "";

                    switch (data.lEventType)
                    {
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_RING_HOOKOFF: //摘机
                            // Channels are logged 1-based: uChannelID 0 shows as "通道1".
                            str = "通道" + (data.uChannelID + 1).ToString() + "：电话机摘机";
                            try
                            {
                                // Builds DirectorySound + phone (or "unknown") + "\" +
                                // yyyyMMddHHmmss + ".wav". startrecfile_Click converts the
                                // backslash to this system's separator and creates the folder.
                                // SoundList later reads the phone from the folder name and the
                                // time from the file name.
                                string currFname = CCHelper.DirectorySound.Trim() + (string.IsNullOrEmpty(CurrentPhone) ? "unknown" : CurrentPhone).Trim();
                                currFname = currFname.Trim() + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss").Trim();
                                currFname = currFname.Trim() + ".wav";
                                // The handle returned is kept in CurrentRecHandle for the stop at
                                // hook down.
                                CCHelper.startrecfile_Click(data.uChannelID, currFname, ref CurrentRecHandle);
                                CurrentFile = currFname;
                            }
                            catch (Exception e)
                            {
                                Loger.WriteErrorLog("【录音盒子】DefWndProc.BRI_EVENT_MESSAGE：" + e.Message, e);
                                // A failure to start recording is logged and shown, and
                                // CurrentFile keeps the previous call's path.
                                MessageBox.Show(e.Message);
                            }
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_HOOKDOWN: //挂机
                            str = "通道" + (data.uChannelID + 1).ToString() + "：电话机挂机";
                            //添加客户通信
                            CCBll.AddCall(string.IsNullOrEmpty((CurrentPhone ?? "").Trim()) ? "unknown" : CurrentPhone, CurrentFile, rentId, chainId, xpartsId, userId, State);
                            //停止录音
                            CCHelper.stoprecfile_Click(data.uChannelID, CurrentRecHandle);
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_RINGING: //响铃
                            str = "通道" + (data.uChannelID + 1).ToString() + "：来电响铃";
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_CALLERID: //来电号码
                            InOut = 1;
                            State = true;
                            // Example: " 010-1234 5678" followed by NULs becomes "01012345678"
                            // after dashes, spaces and trailing NULs are removed. The next step
                            // then drops its one leading zero, giving "1012345678".
                            string calledid = CCHelper.FromASCIIByteArray(data.szData).Trim().Replace("-", "").Replace(" ", "").TrimEnd('\0');
                            if (!string.IsNullOrEmpty(calledid))
                            {
                                if (calledid.StartsWith("0"))
                                {
                                    calledid = calledid.Substring(1);
                                }
                                str = "通道" + (data.uChannelID + 1).ToString() + "：接收到来电号码 " + calledid;
                                //把来电号存到一个全局变量
                                string reg = "^([0-9]\\d*|0)$";
                                Regex regex = new Regex(reg);
                                if (!regex.IsMatch(calledid))
                                {
                                    CurrentPhone = "未识别" + DateTime.Now.ToString("yyyyMMddHHmmss");
                                }
                                else
                                {
                                    CurrentPhone = calledid;
                                };
                                ShowMessage("当前来电号码：" + CurrentPhone);
                                //查看当前是否登录(换作客户端登录状态进行检验)
                                FrmArgs args = new FrmArgs();
                                args.CurrentChainId = chainId;
                                args.CurrentErpUserId = userId;
                                args.CurrentRentId = rentId;
                                args.CurrentToken = token;
                                // The login check is a blocking web request. On 0, or when the
                                // server cannot be asked, a box is shown and the method returns
                                // early, so the page gets no number and nothing is logged.
                                // CurrentPhone stays set for the recording.
                                if (new BLLBarCode().CheckUserByToken(args) == 0)
                                {
                                    MessageBox.Show(string.Format("来电号码:{0},当前未登录无法提供相关客户信息！", calledid));
                                    return;
                                };

                                // Goes to the first connection only, as
                                // {'action':'phone','phone':'1012345678'}.
                                SendMsg("{'action':'phone','phone':'" + calledid.Trim() + "'}");
                            }
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_STOPINGCALL: //停止呼入(挂机)，产生一个未接电话
                            str = "通道" + (data.uChannelID + 1).ToString() + "：停止呼入，产生一个未接电话 ";
                            State = false;
                            // A missed call is posted with State false and no recording file.
                            CCBll.AddCall(CurrentPhone, string.Empty, rentId, chainId, xpartsId, userId, State);
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_DTMF: //播放语音时，接收到按键
                            str = "通道" + (data.uChannelID + 1).ToString() + "：接收到按键 " + CCHelper.FromASCIIByteArray(data.szData).Trim().Replace("-", "").Replace(" ", "").TrimEnd('\0');
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_REMOTEON_HOOK: //遥控挂机
                            str = "通道" + (data.uChannelID + 1).ToString() + "：远程挂机 ";
                            State = true;
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_BUSYTION: //检测到忙音
                            str = "通道" + (data.uChannelID + 1).ToString() + "：接收到忙音,线路已经断开 ";
                            State = false;
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_DIAL_TONE_ON: //检测到拨号音
                            InOut = -1;
                            str = "通道" + (data.uChannelID + 1).ToString() + "：检测到拨号音 ";
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_DIAL_AFTCALL: //电话机拨号
                            // The dialled number, cleaned like a caller id and without * and #,
                            // becomes the folder of the recording started at hook off.
                            CurrentPhone = CCHelper.FromASCIIByteArray(data.szData).Trim().Replace("-", "").Replace(" ", "").TrimEnd('\0').Replace("*", "").Replace("#", "");
                            str = "通道" + (data.uChannelID + 1).ToString() + "：电话机拨号 " + CCHelper.FromASCIIByteArray(data.szData).Trim().Replace("-", "").Replace(" ", "").TrimEnd('\0');
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_RING_BACK: //回铃音
                            InOut = -1;
                            State = true;
                            str = "通道" + (data.uChannelID + 1).ToString() + "：拨号后接收到回铃音 ";
                            break;
                        case Client.QPY.CC301.BriSDKLib.TBriComm.BRI_EVENT_DEVICECONT_INFO: //检测设备状态事件
                            // Device-state events are logged only for lResult 3.
                            if (data.lResult == 3)
                            {
                                str = "通道" + (data.uChannelID + 1).ToString() + "：设备可能被移除 ";
                            }
                            break;
                    }
                    // Events that set no text are not logged, such as a caller id with an empty
                    // number.
                    if (str.Length > 0)
                    {
                        JLogger.Current.Info("【录音盒子消息循环】" + str);
                    }
                    break;
                #endregion

                default:
                    base.DefWndProc(ref m);
                    break;
            }
        }
        #endregion

        #region 语音播报
        /// <summary>
        /// Downloads WAV audio for speechText from speechDomain's SpeechHandler.ashx, with a random
        /// rd so each URL differs. It blocks on the download, then polls every 100 ms until
        /// playback ends, so the calling thread waits for both. An empty domain falls back to the
        /// default server.
        /// </summary>
        public void Speak(string speechText, string speechDomain = "")
        {
            if (string.IsNullOrEmpty(speechDomain))
            {
                speechDomain = "http://speech.service.example";
            }
            using (HttpClient client = new HttpClient())
            {
                long ticks = DateTime.Now.Ticks;
                // The seed mixes the low and high 32 bits of the tick count.
                Random random = new Random((int)ticks | (int)(ticks >> 32));
                // The upper bound is exclusive, so rd runs from 1000 to 9999.
                int randomNum = random.Next(1000, 10000);
                var clientResult = client.GetByteArrayAsync(speechDomain + "/Ashx/SpeechHandler.ashx?text=" + HttpUtility.UrlEncode(speechText) + "&rd=" + randomNum).Result;
                using (MemoryStream stream = new MemoryStream(clientResult))
                {
                    using (WaveOutEvent wo = new WaveOutEvent())
                    {
                        // WaveFileReader accepts only WAV data; any other response throws to the
                        // caller.
                        wo.Init(new WaveFileReader(stream));
                        wo.Play();
                        while (wo.PlaybackState == PlaybackState.Playing)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
            }
        }

        #endregion

        #region Menus
        
        /// <summary>
        /// 创建主Menu
        /// </summary>
        private void CreateMainMenu()
        {
            //打印服务
            MenuItem[] fileMenuItems = {
                   new MenuItem("启动电话盒子", PhoneOpt),
                   new MenuItem("电话录音记录", OpenSoundList), 
                   new MenuItem("显示当前连接", ConnectView), 
                   new MenuItem("显示远程监听",ConnectRemote), 
                   new MenuItem("清空显示信息",(s,e)=>{txtmsg.Text = string.Empty;}),
                   new MenuItem("退出", menuQuit_Click)};

            //工具
            MenuItem[] toolsMenuItems = {
                                               new MenuItem("条码打印工具", OpenPrinterMenuItem_Click),
                                               new MenuItem("网络监测", PingDomian),
                                               new MenuItem("本地调试", PrintTest),
                                               new MenuItem("本机MAC地址", GetLocalMac),
                                               new MenuItem("测试电话盒子", (s,e)=>{Random rd = new Random();string w="";w=rd.Next(1000000001, 2000000000).ToString();SendMsg("{'action':'phone','phone':'"+w+"'}");})
                                             };
            //帮助
            MenuItem[] helpMenuItems = { new MenuItem("设置", new EventHandler(SettingsCommand)), new MenuItem("关于", new EventHandler(HelpAboutCommand)), new MenuItem("重启程序", RestApp), new MenuItem("远程主机重连",RestRemote), new MenuItem("本机标识码", GetLocalUniqueCode) };
            //主菜单
            MenuItem[] mainMenuItems = {
                                               new MenuItem("文件", fileMenuItems),
                                               new MenuItem("工具", toolsMenuItems),
                                               new MenuItem("帮助", helpMenuItems)};

            //加载菜单
            this.Menu = new MainMenu(mainMenuItems);
        }

        private void SettingsCommand(object sender, EventArgs e)
        {
            FrmSettings frmSetting = new FrmSettings();
            frmSetting.ShowDialog();
        }

        private void ConnectView(object sender, EventArgs e)
        {
            ShowCookies();
        }

        private void ConnectRemote(object sender, EventArgs e)
        {
            if (rp != null)
                rp.ShowConnections();
        }

        /// <summary>
        /// The MAC is copied only when a card was found; the box shows it either way.
        /// </summary>
        private void GetLocalMac(object sender, EventArgs e)
        {
            string uniqueCode = new MacHelper().GetFirstMacAddress();
            if (!string.IsNullOrEmpty(uniqueCode))
            {
                Clipboard.SetDataObject(uniqueCode);
            }
            MessageBox.Show("MAC(已复制):" + uniqueCode);
        }

        /// <summary>
        /// Prints the datas of the JSON built in FrmTest, without a title and directly on the UI
        /// thread rather than through Receiver.
        /// </summary>
        private void PrintTest(object sender, EventArgs e)
        {
            FrmTest frmTest = new FrmTest();
            if (frmTest.ShowDialog() == DialogResult.OK)
            {
                string results = frmTest.JsonDatas;
                //执行打印
                //判断是否有效json格式
                JToken jt = JToken.Parse(results);
                string datas = _c.IfNull(jt.Value<string>("datas"));//打印数据
                _printer.ClientInfo(datas, "", 0);
            }
        }

        private void GetLocalUniqueCode(object sender, EventArgs e)
        {
            // UniqueCode is computed again for the clipboard and yields the same value. Clipboard
            // errors are ignored after the box has shown the code.
            MessageBox.Show(Loger.UniqueCode, "本机标识码");

            try
            {
                Clipboard.SetDataObject(Loger.UniqueCode);
            }
            catch
            {
            }
        }

        protected void OpenSoundList(object sender, EventArgs e)
        {
            try
            {
                SoundList f = new SoundList();
                f.ShowDialog();
            }
            catch (Exception expfw)
            {
                MessageBox.Show(expfw.Message);
                JLogger.Current.Error("[查看来电清单]异常:" + expfw.Message.ToString(), "DemoAppImpl.OpenSoundList", expfw);
            }
        }

        public void OpenPrinterMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Refuses to start a second BarCode process.
                if (Process.GetProcessesByName("BarCode").Length > 0)
                {
                    MessageBox.Show("亲,打印工具已在运行,不能再次开启！");
                    return;
                }
                // One null argument, which OpenPrinterProcess passes as a single empty quoted
                // argument.
                FrmHelper.OpenPrinterProcess(new string[1]);
            }
            catch (Exception exp)
            {
                JLogger.Current.Error("[启动条码打印]异常:" + exp.Message.ToString(), "openPrinterMenuItem_Click", exp);
                MessageBox.Show(exp.Message);
            }
        }


        private void PingDomian(object sender, EventArgs e)
        {
            FrmPing f = new FrmPing();
            f.Show();
        }

        private void HelpAboutCommand(object sender, EventArgs e)
        {
            // The year comes from the clock at the time of the click.
            MessageBox.Show("汽配云客户端(浏览器版)" + DateTime.Now.Year);
        }

        #endregion
        #region 监听任务栏
        /// <summary>
        /// 窗口大小改变处理函数
        /// </summary>
        private void FrmMain_SizeChanged(object sender, EventArgs e)
        {
            //判断是否选择的是最小化按钮
            if (WindowState == FormWindowState.Minimized)
            {
                //隐藏任务栏区图标
                this.notifyIcon1.Visible = true;
                // Minimized: the window leaves the taskbar and is reached through the tray icon.
                // Otherwise the taskbar entry returns and the tray icon is hidden.
                this.ShowInTaskbar = false;


            }
            else
            {
                //图标显示在任务栏
                this.ShowInTaskbar = true;
                this.notifyIcon1.Visible = false;
            }
        }
        /// <summary>
        /// 菜单项单击事件(浮现右边菜单)
        /// </summary>
        private void ShowMainFrm_Click(object sender, EventArgs e)
        {

            //还原窗体显示
            WindowState = FormWindowState.Normal;
            //激活窗体并给予它焦点
            this.Activate();
        }
        /// <summary>
        /// 监听窗口最小化前事件
        /// </summary>
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            //重启程序、关机时放行,用户关闭时才最小化
            if (e.CloseReason != CloseReason.UserClosing) return;
            //设置该窗体的显示状态是最小化
            WindowState = FormWindowState.Minimized;
            // Only a user close is turned into minimizing. Application.Restart, shutdown and other
            // reasons let the window close.
            e.Cancel = true;
        }
        private void menuQuit_Click(object sender, EventArgs e)
        {
            // Closes the box and the connections, then ends the process with Environment.Exit,
            // which skips the FormClosing cancel above.
            CCHelper.monitorPhoneOpt(false, (int)this.Handle);
            ServerClose();
            Environment.Exit(0);//不留监控程序
        }
        #endregion
        #region 电话录音盒子状态
        /// <summary>
        /// 当前开关状态
        /// </summary>
        private bool phoneState;
        /// <summary>
        /// The recording handle from hook off, used at the next hook down; 0 before the first
        /// recording.
        /// </summary>
        private int CurrentRecHandle = 0;
        /// <summary>
        /// 启动服务开关电话盒子菜单事件
        /// </summary>
        private void PhoneOpt(object sender, EventArgs e)
        {
            // FrmMain_Load sets phoneState to true, so the first click after start closes the box.
            phoneState = !phoneState;
            CCHelper.monitorPhoneOpt(phoneState, (int)this.Handle);

            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                item.Text = this.phoneState ? "关闭电话盒子" : "启动电话盒子";
            }
        }

        /// <summary>
        /// 窗体加载事件，在窗体出现之前发生。 
        /// </summary>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            // Order matters: Start needs the server and list from ServerInit, and the box needs
            // this window's handle to post its events.
            ServerInit();
            Start();
            phoneState = true;
            CCHelper.monitorPhoneOpt(true, (int)this.Handle);
            //窗口最小化
            WindowState = FormWindowState.Minimized;
            if (GetOsVersion())//开启每天自动重启
            {
                // 60 × 1000 × 60 × 6 = 21,600,000 ms. Elapsed fires on a pool thread, so the
                // restart is marshalled to the UI thread. It restarts only before 13:00: started
                // at 03:00, the timer fires at 09:00 and restarts. Started at 08:00, it fires at
                // 14:00 and 20:00 without restarting, then restarts at 02:00.
                timer2 = new System.Timers.Timer(60 * 1000 * 60 * 6);//实例化Timer类 设置间隔时间为6小时(60 * 1000 * 60 * 6)
                timer2.Elapsed += new System.Timers.ElapsedEventHandler(
                (s, ent) =>
                {
                    this.Invoke((Action)(() =>
                    {
                        if (DateTime.Now.Hour < 13)//13点前重启程序
                        {
                            JLogger.Current.Info("重新启动打印服务程序！");
                            Application.Restart();
                        }
                    }));
                }
                );
                timer2.Start();
            }
        }

        private void RestApp(object sender, EventArgs e)
        {
            Application.Restart();
        }

        private void RestRemote(object sender, EventArgs e)
        {
            if (rp != null)
                rp.RestConn();
            else
                ShowMessage("远程主机打印监听未启动");
        }
        /// <summary>
        /// 判断系统版本
        /// </summary>
        /// <returns></returns>
        private bool GetOsVersion()
        {
            ///Microsoft Windows 2000 5.0
            ///Microsoft Windows XP 5.1
            ///Microsoft Windows Server 2003 5.2
            ///Windows Vista 6.0
            ///Windows Server 2008 6.0
            ///Windows 7 6.1 
            ///Windows Server 2008 R2 6.1
            ///Windows 8 6.2
            ///Windows Server 8 6.2
            Version osInfo = System.Environment.OSVersion.Version;
            // True for versions 5.0, 5.1, 6.0 and 6.1; false for 5.2, 6.2 and every other version.
            if (osInfo.Major == 5)
            {
                if (osInfo.Minor == 1)//windows-xp
                {
                    return true;
                }
                else if (osInfo.Minor == 2)//windows 2003
                {
                    return false;
                }
                else if (osInfo.Minor == 0)//windows 2000
                {
                    return true;
                }
            }
            else if (osInfo.Major == 6)
            {
                if (osInfo.Minor == 0)//windows vista / 2008
                {
                    return true;
                }
                else if (osInfo.Minor == 1)//windows 7 / 2008 R2
                {
                    return true;
                }
                else if (osInfo.Minor == 2)//windows 8
                {
                    return false;
                }
            }
            return false;
        }

        #endregion        
    }
}
