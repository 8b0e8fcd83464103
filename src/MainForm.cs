/*
 * Plays a looping playlist of SWF movies in a borderless, topmost window, using a Flash ActiveX
 * control and settings read from a JSON file named on the command line. A background task shows
 * each movie for a configured number of one-second ticks, then stops it and moves on, wrapping at
 * either end. A second background task waits on named semaphores and reads a byte from a named
 * shared-memory block that another process writes. That byte sets prevNext, which the playback
 * loop reads and resets to jump back or skip ahead. While the mouse is over the movie, the system
 * arrow cursor is swapped for an empty one.
 */
using AxShockwaveFlashObjects;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace SwfScrollPlayer
{
    public class MainForm : Form
    {
        /// <summary>
        /// Filled by LoadConfig before SetWindow and PlaySwf read it; if loading throws, the catch
        /// skips every later setup step.
        /// </summary>
        ConfigInfo ConfigInformation;

        /// <summary>
        /// Replacing OCR_NORMAL changes the arrow cursor for every window on the system, not only
        /// this form.
        /// </summary>
        public const uint OCR_NORMAL = 32512; //默认光标图片ID  
        public const uint SPI_SETCURSORS = 0x0057; //用于重新加载系统光标  
        public const uint SPIF_SENDWININICHANGE = 0X02;//WinINI发送广播,通知系统参数变更  
        [DllImport("User32.DLL")]
        public static extern IntPtr LoadCursorFromFile(String fileName);
        [DllImport("User32.DLL")]
        public static extern bool SetSystemCursor(IntPtr hcur, uint id);
        [DllImport("User32.DLL")]
        public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        public MainForm(string[] args)
        {
            InitializeComponent();
            KeyPress += MainForm_KeyPress;
            SwfContent.MouseEnter += SwfContent_MouseEnter;
            SwfContent.MouseLeave += SwfContent_MouseLeave;
            // Without a path, the form still opens at the designer's 800x450 size, with no movie
            // and no message listener.
            if (args.Length == 0)
            {
                MessageBox.Show("需要提供配置文件路径");
                return;
            }
            try
            {
                //加载json配置文件
                LoadConfig(args[0]);

                //根据配置文件配置窗口
                SetWindow();

                //播放swf动画
                // PlaySwf's loop calls Invoke at once, which needs the window handle that
                // Application.Run would create only later.
                CreateHandle();
                PlaySwf();

                //接收CE发送过来的消息
                HandleCommunicate();
            }
            catch (Exception e)
            {
                // Setup errors are logged and shown, but construction continues and the form still
                // opens.
                WriteLog(e.ToString());
                MessageBox.Show(e.Message);
            }
            //设置最前
            this.TopMost = true;
        }

        private void MainForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            // 17 is the control character produced by Ctrl+Q, and KeyPreview lets the form see it
            // even while the Flash control has focus. The cursor is restored first because the
            // empty cursor is system-wide and would outlast the process.
            if (e.KeyChar == 17)
            {
                SwfContent_MouseLeave(null, null);
                this.Close();
            }
        }

        private void SwfContent_MouseEnter(object sender, EventArgs e)
        {
            //让光标用空的图案标志
            SetSystemCursor(LoadCursorFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "empty.cur")), OCR_NORMAL);
        }

        private void SwfContent_MouseLeave(object sender, EventArgs e)
        {
            //恢复系统光标图案  
            SystemParametersInfo(SPI_SETCURSORS, 0, IntPtr.Zero, SPIF_SENDWININICHANGE);
        }


        private void LoadConfig(string path)
        {
            using (StreamReader r = new StreamReader(path, Encoding.UTF8))
            {
                string json = r.ReadToEnd();
                // swfs must hold at least one item, because PlaySwf indexes it straight away.
                ConfigInformation = JsonConvert.DeserializeObject<ConfigInfo>(json);
            }
        }
        /// <summary>
        /// 根据配置文件配置窗口
        /// </summary>
        private void SetWindow()
        {
            // Takes effect because InitializeComponent sets StartPosition to Manual.
            this.Location = new System.Drawing.Point(ConfigInformation.x, ConfigInformation.y);
            this.Width = ConfigInformation.width;
            this.Height = ConfigInformation.height;
        }
        /// <summary>
        /// 播放swf文件
        /// </summary>
        private void PlaySwf()
        {
            // Runs on a pool thread, so every touch of the ActiveX control goes through Invoke to
            // the UI thread.
            Task.Run(async () =>
            {
                int swfIndex = 0;
                while (true)
                {
                    //初始化结尾帧
                    int BackFrame = ConfigInformation.swfs[swfIndex].duration - 1;
                    this.Invoke(new Action(() =>
                    {
                        SwfContent.Movie = ConfigInformation.swfs[swfIndex].path;
                        SwfContent.Play();
                    }));
                    //等待播放
                    while (BackFrame != 0)
                    {
                        // Each tick waits one second. With duration 5, BackFrame starts at 4, so
                        // the movie stops after about four seconds, and with duration 1 it stops
                        // at once. A signal is noticed only after a tick, so it takes effect
                        // within about a second.
                        await Task.Delay(1000);
                        BackFrame--;
                        if (prevNext == -1)
                        {
                            // Subtracting 2 lets the later ++ land one before the current item.
                            // For example, with 3 items at index 0, it goes to -2, then -1, which
                            // wraps to 2.
                            swfIndex -= 2;
                            prevNext = 0;
                            break;
                        }
                        else if (prevNext == 1)
                        {
                            // A next signal just ends the wait early, so the normal increment
                            // moves forward.
                            prevNext = 0;
                            break;
                        }
                    }
                    //暂停
                    this.Invoke(new Action(() =>
                    {
                        SwfContent.Stop();
                    }));
                    //设置下一个swf播放文件
                    swfIndex++;
                    if (swfIndex >= ConfigInformation.swfs.Count)
                    {
                        swfIndex = 0;
                    }
                    if (swfIndex < 0)
                    {
                        swfIndex = ConfigInformation.swfs.Count - 1;
                    }
                }
            });
        }

        /// <summary>
        /// The reader task sets this to -1 for previous or 1 for next, and the playback loop resets
        /// it to 0 once it acts on it.
        /// </summary>
        int prevNext = 0;
        /// <summary>
        /// 接收CE发送过来的消息
        /// </summary>
        private void HandleCommunicate()
        {
            // The names make the semaphores shared with the writing process; if they already
            // exist, these initial counts are ignored. ReadMap starts at 0, so the reader blocks
            // until the writer signals. Releasing WriteMap afterwards lets the writer send the
            // next message.
            Semaphore m_Write = new Semaphore(1, 1, "WriteMap");
            Semaphore m_Read = new Semaphore(0, 1, "ReadMap");

            // INVALID_HANDLE_VALUE backs the 1024-byte block with the paging file, and the name
            // lets the other process open the same block. A size of 0 in MapViewOfFile maps the
            // whole block.
            IntPtr sharedHandle = CreateFileMapping(
               new IntPtr(INVALID_HANDLE_VALUE),
               0,
               PAGE_READWRITE,
               0,
               1024,
               "shareMemory");

            IntPtr addr = MapViewOfFile(
                sharedHandle,
                FILE_MAP_ALL_ACCESS,
                0,
                0,
                0x00000000);

            Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(100);

                    try
                    {
                        // Blocks the pool thread until a message arrives; the 100 ms delay only
                        // spaces out the reads.
                        m_Read.WaitOne();

                        byte[] buf = new byte[8];
                        byteCopy(buf, addr);
                        // Only the first byte is read: 1 means previous and 2 means next. Any
                        // other value is consumed without effect.
                        if (buf[0] == 1)
                        {
                            prevNext = -1;
                        }
                        else if (buf[0] == 2)
                        {
                            prevNext = 1;
                        }

                        m_Write.Release();
                    }
                    catch (Exception ex)
                    {
                        WriteLog(ex.ToString());
                    }
                }
            });
        }
        /// <summary>
        /// Copies bytes up to and including the first zero, or until dst is full; with the 8-byte
        /// buffer, at most 8 bytes are read.
        /// </summary>
        unsafe private static void byteCopy(byte[] dst, IntPtr src)
        {
            fixed (byte* pp = dst)
            {
                byte* p = pp;
                byte* pt = (byte*)src;
                byte t;
                int count = 0;
                do
                {
                    *p++ = t = *pt++;
                } while (t != 0 && ++count < dst.Length);
            }
        }

        //写入日志
        void WriteLog(string msg)
        {
            // The relative path resolves against the current working directory, not the
            // executable's folder used for empty.cur. The file is opened for append, and this is
            // also called from the reader task.
            StreamWriter sw = new StreamWriter("log.txt", true, Encoding.UTF8);
            sw.WriteLine(msg);
            sw.Close();
        }


        #region memfile
        //创建文件映射,由CE启动进程按照接口协议
        private const int INVALID_HANDLE_VALUE = -1;    //无效句柄
        private const int PAGE_READWRITE = 0x0004;      //可读可写入
        private const int FILE_MAP_ALL_ACCESS = 0x0002;
        private const int FILE_MAP_WRITE = 0x0002;
        [DllImport("Kernel32.dll")]
        private static extern IntPtr CreateFileMapping(IntPtr hFile,
            uint lpAttributes, uint flProtect,
            uint dwMaximumSizeHigh, uint dwMaximumSizeLow,
            string lpName);
        [DllImport("Kernel32.dll")]
        private static extern IntPtr MapViewOfFile(IntPtr hFileMappingObject,
            uint dwDesiredAccess, uint dwFileOffsetHight,
            uint dwFileOffsetLow, uint dwNumberOfBytesToMap);
        #endregion

        private System.ComponentModel.IContainer components = null;
        private AxShockwaveFlash SwfContent;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the Flash control filling a borderless, topmost window hidden from the taskbar;
        /// the control's OcxState comes from resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.SwfContent = new AxShockwaveFlash();
            ((System.ComponentModel.ISupportInitialize)(this.SwfContent)).BeginInit();
            this.SuspendLayout();
            // 
            // SwfContent
            // 
            this.SwfContent.Dock = DockStyle.Fill;
            this.SwfContent.Enabled = true;
            this.SwfContent.Location = new System.Drawing.Point(0, 0);
            this.SwfContent.Name = "SwfContent";
            this.SwfContent.OcxState = ((AxHost.State)(resources.GetObject("SwfContent.OcxState")));
            this.SwfContent.Size = new System.Drawing.Size(800, 450);
            this.SwfContent.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.SwfContent);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "动画循环播放器";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.SwfContent)).EndInit();
            this.ResumeLayout(false);
        }
    }


    /// <summary>
    /// path is assigned to the control's Movie, and duration counts the one-second ticks traced in
    /// PlaySwf.
    /// </summary>
    public class SwfItem
    {
        public string path { set; get; }
        public int duration { set; get; }
    }

    /// <summary>
    /// x and y give the window's screen position, and width and height its size in pixels.
    /// </summary>
    public class ConfigInfo
    {
        public int x { set; get; }
        public int y { set; get; }
        public int width { set; get; }
        public int height { set; get; }
        public List<SwfItem> swfs { set; get; }
    }
}
