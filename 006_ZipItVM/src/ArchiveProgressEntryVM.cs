/*
 * Per-file progress for an archive operation is published through BaseVM's OnPropertyChanged. A
 * StopwatchEx measures working time, and a 500 ms timer rewrites TimeDesc with minutes and seconds
 * elapsed; Start, Pause, Resume and Stop drive both together. Setting FileSize or FileProgress
 * recomputes FileProgressPercent, and each percent change samples throughput. The speed is taken
 * from TotalProgress at most once per second, and TotalProgress raises no notification of its own.
 */
using System;
using System.Timers;
using CommonUtils;
using ZipItModel.Archive;

namespace ZipItVM
{
    public class ArchiveProgressEntryVM : BaseVM, IArchiveProgressEntry
    {
        StopwatchEx m_watch = new StopwatchEx();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread unless a synchronizing object
        /// is set, so TimeDesc notifications come from off the caller's thread.
        /// </summary>
        Timer m_timerRemain = new Timer();

        public ArchiveProgressEntryVM()
        {
            m_timerRemain.Interval = 500;
            m_timerRemain.Elapsed += OnElapsed_timer;
        }

        /// <summary>
        /// FileSize = 0 and FileProgress = 0 each set the percent to 1 through the zero-size
        /// branch. The explicit FileProgressPercent = 0 afterwards is what leaves it at 0. Neither
        /// the watch nor the timer is stopped here.
        /// </summary>
        public void Clear()
        {
            m_preElipsedTime = 0;
            TotalProgress = 0;
            m_preTotalProgress = 0;
            FileName = String.Empty;
            FileSize = 0;
            FileProgress = 0;
            FileProgressPercent = 0;
            FileNumberProgress = 0;
            ProgressSpeed = 0;
            TimeDesc_set("Ready");
        }
        /// <summary>
        /// Resets the speed baselines along with TotalProgress so the first speed sample measures
        /// from this start, and leaves the file fields as they were.
        /// </summary>
        public void Start()
        {
            m_timerRemain.Start();
            m_watch.Start();
            TotalProgress = 0;
            m_preTotalProgress = 0;
            TimeDesc_set("Working...");
            m_preElipsedTime = 0;
        }
        public void Stop()
        {
            m_watch.Stop();
            m_timerRemain.Stop();
        }
        public void Pause()
        {
            m_watch.Pause();
            m_timerRemain.Stop();
        }
        public void Resume()
        {
            m_watch.Resume();
            m_timerRemain.Start();
        }
        #region FileName
        private string m_sFileName;
        public string FileName
        {
            get { return m_sFileName; }
            set
            {
                m_sFileName = value;
                OnPropertyChanged("FileName");
            }
        }
        #endregion
        #region FileSize
        private long m_fileSize;
        public long FileSize
        {
            get { return m_fileSize; }
            // A zero size counts as finished (percent 1); otherwise, for example, progress 512 of
            // size 2048 gives 0.25.
            set
            {
                m_fileSize = value;

                // zero file extraction
                if (m_fileSize == 0)
                    FileProgressPercent = 1;
                else
                    FileProgressPercent = (float)FileProgress / m_fileSize;
                OnPropertyChanged("FileSize");
            }
        }
        #endregion

        #region FileProgress
        private long m_fileProgress;
        public long FileProgress
        {
            get { return m_fileProgress; }
            set
            {
                m_fileProgress = value;
                FileProgressPercent_update();
                OnPropertyChanged("FileProgress");
            }
        }
        #endregion
        #region TotalProgress
        long m_totalProgress;
        /// <summary>
        /// A plain value with no notification: it is read only when a later FileSize or
        /// FileProgress change triggers a speed sample.
        /// </summary>
        public long TotalProgress
        {
            get { return m_totalProgress; }
            set { m_totalProgress = value; }
        }
        #endregion
        #region FileProgressPercent
        private float m_fileProgressPercent;
        public float FileProgressPercent
        {
            get { return m_fileProgressPercent; }
            // Every percent change also calls ProgressSpeed_update, so speed is sampled only while
            // file progress keeps changing.
            set
            {
                m_fileProgressPercent = value;
                ProgressSpeed_update();
                OnPropertyChanged("FileProgressPercent");
            }
        }
        #endregion
        #region FileNumberProgress
        private int m_nFileNumberProgress;
        public int FileNumberProgress
        {
            get { return m_nFileNumberProgress; }
            set
            {
                m_nFileNumberProgress = value;
                OnPropertyChanged("FileNumberProgress");
            }
        }
        #endregion
        #region ProgressSpeed
        private float m_nProgressSpeed;
        public float ProgressSpeed
        {
            get { return m_nProgressSpeed; }
            set
            {
                m_nProgressSpeed = value;
                OnPropertyChanged("ProgressSpeed");
            }
        }
        #endregion
        #region TimeDesc
        string m_timeDesc;
        public string TimeDesc
        {
            get { return m_timeDesc; }
        }
        void TimeDesc_set(string desc)
        {
            m_timeDesc = desc;
            OnPropertyChanged("TimeDesc");
        }
        long m_preElipsedTime = 0;
        long m_preTotalProgress = 0;
        /// <summary>
        /// Recomputes at most once per second of watch time. Example: baseline 0 ms, now 1500 ms,
        /// TotalProgress grown by 3,145,728. That gives 3145728 / 1.5 / 1048576 = 2.0, which is MiB
        /// per second if progress counts bytes. The baselines then move to the current values.
        /// </summary>
        void ProgressSpeed_update()
        {
            long nCurrTime = m_watch.ElapsedMilliseconds;
            if (nCurrTime > m_preElipsedTime + 1000)
            {
                long nIncProgress = TotalProgress - m_preTotalProgress;
                ProgressSpeed = nIncProgress / ((nCurrTime - m_preElipsedTime)*0.001f) / (1024 * 1024);
                m_preTotalProgress = TotalProgress;
                m_preElipsedTime = nCurrTime;
            }
        }
        /// <summary>
        /// Same rule as the FileSize setter: a zero size yields 1, otherwise progress divided by
        /// size.
        /// </summary>
        void FileProgressPercent_update()
        {
            if (m_fileSize != 0)
                FileProgressPercent = (float)FileProgress / m_fileSize;
            else
                FileProgressPercent = 1;
        }
        private void OnElapsed_timer(object source, ElapsedEventArgs e)
        {
            // Converts elapsed milliseconds to whole seconds; for example 125000 ms reads
            // "2m 5s elapsed".
            long nElapsedTimeInSec = (long)(m_watch.ElapsedMilliseconds * 0.001f);
            TimeDesc_set(String.Format("{0}m {1}s elapsed", nElapsedTimeInSec / 60, nElapsedTimeInSec % 60));
        }
        #endregion
    }
}
