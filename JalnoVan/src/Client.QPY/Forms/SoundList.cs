using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Client.QPY.CC301;
using XFrame.Win.Forms;

namespace Client.QPY.Forms
{
    /// <summary>
    /// 电话录音记录: the recordings under CCHelper.DirectorySound (a folder per phone, a file per
    /// call named by its time), phone number and time, newest first.
    /// </summary>
    public class SoundList : BaseListForm
    {
        private readonly ListView lvSounds;

        public SoundList()
        {
            Text = "电话录音记录";
            lvSounds = new ListView();
            lvSounds.Name = "lvSounds";
            lvSounds.Dock = DockStyle.Fill;
            lvSounds.View = View.Details;
            lvSounds.FullRowSelect = true;
            lvSounds.Columns.Add("电话号码", 140);
            lvSounds.Columns.Add("时间", 160);
            lvSounds.Columns.Add("录音文件", 500);
            Controls["pnlMainContainer"].Controls.Add(lvSounds);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            lvSounds.Items.Clear();
            if (!Directory.Exists(CCHelper.DirectorySound))
            {
                return;
            }
            var sounds = Directory.GetFiles(CCHelper.DirectorySound, "*.wav", SearchOption.AllDirectories)
                .Select(f => new { File = f, Phone = Path.GetFileName(Path.GetDirectoryName(f)), Time = TimeOf(f) })
                .OrderByDescending(s => s.Time);
            foreach (var sound in sounds)
            {
                lvSounds.Items.Add(new ListViewItem(new[] { sound.Phone, sound.Time.ToString("yyyy-MM-dd HH:mm:ss"), sound.File }));
            }
        }

        /// <summary>
        /// The call's time from the file's name (yyyyMMddHHmmss), else the file's time.
        /// </summary>
        private static DateTime TimeOf(string file)
        {
            DateTime time;
            return DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out time)
                ? time : File.GetLastWriteTime(file);
        }
    }
}
