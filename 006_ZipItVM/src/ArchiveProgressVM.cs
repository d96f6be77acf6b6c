/*
 * State for one compression or extraction run is exposed to bindings through BaseVM's
 * OnPropertyChanged. Setting IsStarted to true starts a StopwatchEx and a 500 ms timer, and the
 * timer keeps TimeDesc showing the elapsed minutes and seconds. ArchiveProgress drives the overall
 * percent and a once-per-second speed sample. Setting IsComplete to true stops the watch and the
 * timer. IsComplete and IsCanceled together choose the ProcessTypeDesc message through the
 * parameterless TimeDesc_set. FileNumber carries no notification, so it must be set before
 * FileNumberProgress for the "n/total" text to use it.
 */
using System;
using System.Timers;
using CommonUtils;
using ZipItModel.Archive;

namespace ZipItVM
{
    public class ArchiveProgressVM : BaseVM, IArchiveProgress
    {
        StopwatchEx m_watch = new StopwatchEx();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so TimeDesc notifications
        /// from it arrive off the caller's thread.
        /// </summary>
        Timer m_timerRemain = new Timer();

        public ArchiveProgressVM()
        {
            m_timerRemain.Interval = 500;
            m_timerRemain.Elapsed += OnElapsed_timer;
        }

        /// <summary>
        /// The order matters. ProcessTypeDesc is first emptied, but IsComplete = false then runs
        /// the parameterless TimeDesc_set, which with neither flag set restores the "Ready to ..."
        /// text for a Compression or Extraction type. The explicit percent assignments come after
        /// FileSize, FileProgress and ArchiveProgress, whose zero-size branches set 1, so both
        /// percents end at 0. The watch and timer are not stopped.
        /// </summary>
        public void Clear()
        {
            m_preElipsedTime = 0;
            m_preArchiveProgress = 0;
            ProcessTypeDesc_set(String.Empty);
            FileName = String.Empty;
            FileSize = 0;
            FileProgress = 0;
            FileProgressPercent = 0;
            FileNumber = 0;
            FileNumberProgressDesc = String.Empty;
            ArchiveSize = 0;
            ArchiveProgress = 0;
            ArchiveProgressPercent = 0;
            IsStarted = false;
            IsComplete = false;
            IsCanceled = false;
            ProgressSpeed = 0;
            TimeDesc_set("Ready");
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
        #region ProcessType
        private ArchiveProgressType m_processType;
        public ArchiveProgressType ProcessType
        {
            get { return m_processType; }
            // Both known types reset the description to their ready text; any other value leaves
            // the description as it was. Only "ProcessType" is notified, not IsExtracting.
            set
            {
                m_processType = value;
                switch (m_processType)
                {
                    case ArchiveProgressType.Compression:
                        ProcessTypeDesc_set("Ready to compress...");
                        break;
                    case ArchiveProgressType.Extraction:
                        ProcessTypeDesc_set("Ready to extract...");
                        break;
                }
                OnPropertyChanged("ProcessType");
            }
        }
        public bool IsExtracting
        {
            get { return ArchiveProgressType.Extraction == m_processType; }
        }
        #endregion
        #region ProcessTypeDesc
        private string m_sProcessTypeDesc;
        public string ProcessTypeDesc
        {
            get { return m_sProcessTypeDesc; }
        }
        void ProcessTypeDesc_set(string sDesc)
        {
            m_sProcessTypeDesc = sDesc;
            OnPropertyChanged("ProcessTypeDesc");
        }
        #endregion
        #region FileSize
        private long m_fileSize;
        public long FileSize
        {
            get { return m_fileSize; }
            // A zero size counts as complete (percent 1), covering zero-byte files; otherwise the
            // percent is FileProgress divided by the new size.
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
            // Same percent formula as FileSize. Unlike ArchiveProgress, this does not sample
            // speed.
            set
            {
                m_fileProgress = value;
                if (m_fileSize != 0)
                    FileProgressPercent = (float)FileProgress / m_fileSize;
                else
                    FileProgressPercent = 1;
                OnPropertyChanged("FileProgress");
            }
        }
        #endregion
        #region FileProgressPercent
        private float m_fileProgressPercent;
        public float FileProgressPercent
        {
            get { return m_fileProgressPercent; }
            set
            {
                m_fileProgressPercent = value;
                OnPropertyChanged("FileProgressPercent");
            }
        }
        #endregion
        #region FileNumber
        private int m_nFileNumber;
        /// <summary>
        /// Stores the total without notifying. FileNumberProgress reads it when building its text,
        /// and IsComplete treats 0 as an empty archive.
        /// </summary>
        public int FileNumber
        {
            get { return m_nFileNumber; }
            set { m_nFileNumber = value; }
        }
        #endregion
        #region FileNumberProcessed
        private int m_nFileNumberProgress;
        /// <summary>
        /// Example: with FileNumber 10, setting 3 produces "3/10". Only FileNumberProgressDesc is
        /// notified, not this property.
        /// </summary>
        public int FileNumberProgress
        {
            get { return m_nFileNumberProgress; }
            set
            {
                m_nFileNumberProgress = value;
                FileNumberProgressDesc = String.Format("{0}/{1}", m_nFileNumberProgress, m_nFileNumber);
            }
        }
        #endregion
        #region FileProcessedDesc
        string m_sFileNumberProgressDesc;
        public string FileNumberProgressDesc
        {
            get { return m_sFileNumberProgressDesc; }
            set
            {
                m_sFileNumberProgressDesc = value;
                OnPropertyChanged("FileNumberProgressDesc");
            }
        }
        #endregion
        #region ArchiveSize
        private long m_archiveSize;
        public long ArchiveSize
        {
            get { return m_archiveSize; }
            set
            {
                m_archiveSize = value;
                OnPropertyChanged("ArchiveSize");
            }
        }
        #endregion
        #region ArchiveProgress

        /// <summary>
        /// Writing this field directly skips the percent, speed and notification work that the
        /// ArchiveProgress setter does.
        /// </summary>
        public long _archiveProgress;
        public long ArchiveProgress
        {
            get { return _archiveProgress; }
            // Example: ArchiveSize 4,000,000 and progress 1,000,000 give 0.25; a zero ArchiveSize
            // gives 1. Every set also offers a speed sample.
            set
            {
                _archiveProgress = value;
                if (ArchiveSize != 0)
                    ArchiveProgressPercent = (float)ArchiveProgress / ArchiveSize;
                else
                    ArchiveProgressPercent = 1;
                ProgressSpeed_update();
                OnPropertyChanged("ArchiveProgress");
            }
        }

        #endregion
        #region ArchiveProgressPercent
        private float m_archiveProgressPercent;
        public float ArchiveProgressPercent
        {
            get { return m_archiveProgressPercent; }
            set
            {
                m_archiveProgressPercent = value;
                OnPropertyChanged("ArchiveProgressPercent");
            }
        }
        #endregion
        #region IsStarted
        private bool m_bIsStarted;
        /// <summary>
        /// True starts the timer and watch, resets the speed baselines and shows "Working...".
        /// False only stores and notifies, without stopping anything.
        /// </summary>
        public bool IsStarted
        {
            get { return m_bIsStarted; }
            set
            {
                m_bIsStarted = value;
                if (m_bIsStarted == true)
                {
                    m_timerRemain.Start();
                    m_watch.Start();
                    m_preArchiveProgress = 0;
                    TimeDesc_set("Working...");
                    m_preElipsedTime = 0;
                }
                OnPropertyChanged("IsStarted");
            }
        }
        #endregion
        #region IsComplete
        // if fail, IsComplete is false and IsCanceled is true
        private bool m_bIsComplete;
        public bool IsComplete
        {
            get { return m_bIsComplete; }
            // True stops timing. When not canceled, it forces both percents to 1 for an empty
            // archive (FileNumber 0), or only the archive percent for a zero total size. Either
            // way, the parameterless TimeDesc_set then rewrites ProcessTypeDesc, not TimeDesc. The
            // percent fix-ups depend on IsCanceled at the moment this is set, while the message is
            // recomputed again by IsCanceled's setter.
            set
            {
                m_bIsComplete = value;
                if (m_bIsComplete == true)
                {
                    m_watch.Stop();
                    m_timerRemain.Stop();

                    // in windows 7 progress bar, if there is an error, cancel and complete mixed.
                    // so consider it as false.
                    if (!IsCanceled)
                    {
                        // empty archive
                        if (FileNumber == 0)
                        {
                            FileProgressPercent = 1;
                            ArchiveProgressPercent = 1;
                        }
                        // adding or extracting zero- folder or file -byte entry
                        else if (ArchiveSize == 0)
                            ArchiveProgressPercent = 1;
                    }
                }
                TimeDesc_set();
                OnPropertyChanged("IsComplete");
            }
        }
        #endregion
        #region IsCanceled
        private bool m_bIsCanceled;
        public bool IsCanceled
        {
            get { return m_bIsCanceled; }
            // Does not stop the watch or timer itself; it only recomputes the status message from
            // both flags.
            set
            {
                m_bIsCanceled = value;
                TimeDesc_set();
                OnPropertyChanged("IsCanceled");
            }
        }
        #endregion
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
        /// <summary>
        /// Picks the message from IsCanceled and IsComplete. Canceled and complete gives the
        /// canceled text, and canceled only gives the failure text. Complete only gives the success
        /// text, and neither gives the ready text. A process type other than the two handled leaves
        /// ProcessTypeDesc unchanged.
        /// </summary>
        void TimeDesc_set()
        {
            if (IsCanceled)
            {
                if (IsComplete)
                {
                    switch (m_processType)
                    {
                        case ArchiveProgressType.Compression:
                            ProcessTypeDesc_set("Canceled in the middle of archive compression");
                            break;
                        case ArchiveProgressType.Extraction:
                            ProcessTypeDesc_set("Canceled in the middle of archive \r\nextraction");
                            break;
                    }
                }
                else
                {
                    switch (m_processType)
                    {
                        case ArchiveProgressType.Compression:
                            ProcessTypeDesc_set("Failed to add zip entry");
                            break;
                        case ArchiveProgressType.Extraction:
                            ProcessTypeDesc_set("Failed to extract to archive");
                            break;
                    }
                }
            }
            else
            {
                if (IsComplete)
                {
                    switch (m_processType)
                    {
                        case ArchiveProgressType.Compression:
                            ProcessTypeDesc_set("Successfully finished compression");
                            break;
                        case ArchiveProgressType.Extraction:
                            ProcessTypeDesc_set("Successfully finished extraction");
                            break;
                    }
                }
                else
                {
                    switch (m_processType)
                    {
                        case ArchiveProgressType.Compression:
                            ProcessTypeDesc_set("Ready to compress...");
                            break;
                        case ArchiveProgressType.Extraction:
                            ProcessTypeDesc_set("Ready to extract...");
                            break;
                    }
                }
            }
        }
        long m_preElipsedTime = 0;
        long m_preArchiveProgress = 0;
        /// <summary>
        /// Sampled only from the ArchiveProgress setter, so the shown speed holds its last value
        /// while progress stalls. Example: baseline 2000 ms, now 3500 ms, progress grown by
        /// 1,572,864. That gives 1572864 / 1.5 / 1048576 = 1.0 per second.
        /// </summary>
        void ProgressSpeed_update()
        {
            long nCurrTime = m_watch.ElapsedMilliseconds;
            if (nCurrTime > m_preElipsedTime + 1000)
            {
                long nIncProgress = ArchiveProgress - m_preArchiveProgress;
                ProgressSpeed = nIncProgress / ((nCurrTime-m_preElipsedTime)*0.001f) / (1024 * 1024);
                m_preArchiveProgress = ArchiveProgress;
                m_preElipsedTime = nCurrTime;
            }
        }
        /// <summary>
        /// The milliseconds are scaled to seconds and truncated: 61,900 ms becomes 61, which reads
        /// "1m 1s elapsed".
        /// </summary>
        private void OnElapsed_timer(object source, ElapsedEventArgs e)
        {
            long nElapsedTimeInSec = (long)(m_watch.ElapsedMilliseconds * 0.001f);
            TimeDesc_set(String.Format("{0}m {1}s elapsed", nElapsedTimeInSec / 60, nElapsedTimeInSec % 60));
        }
        #endregion
    }
}
