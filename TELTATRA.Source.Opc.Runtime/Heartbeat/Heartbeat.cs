/*
 * Periodically writes a cycling counter value to a named item through the client provider, so the
 * connected source sees a changing heartbeat. Settings are read from an ISourceEdit when the
 * object is constructed and again in UpdateHeartbeat, which stops the timer, reloads the settings
 * and restarts it. StartHeartbeat arms the timer only when the heartbeat is enabled. Each timer
 * tick writes the current value under a lock, and the value cycles from 0 to 9. Dispose stops and
 * releases the timer.
 */
using System;
using TELTATRA.BusinessCore.Helpers;
using TELTATRA.BusinessCore.Interfaces;
using TELTATRA.Source.Opc.Business.Sources;
using TELTATRA.Source.Opc.Runtime.SourceConnection;

namespace TELTATRA.Source.Opc.Runtime.Heartbeat
{
    /// <summary>
    /// Defines the <see cref="Heartbeat" />.
    /// </summary>
    public class Heartbeat: IHeartbeat, IDisposable
    {
        #region Fields

        /// <summary>
        /// WriteInterval is multiplied by this to get the timer interval in milliseconds.
        /// </summary>
        private const int MillisecondPerSec = 1000;
        private string _sourceName;
        private int _writeInterval;
        /// <summary>
        /// Value written on the next tick; Initialize sets it to 0, and it wraps back to 0 after 9
        /// is written.
        /// </summary>
        private int _valueToWrite;
        private readonly Concurrent<System.Timers.Timer> _writeTimer;
        private readonly IClientProvider _clientProvider;
        private ILogger _logger;

        #endregion Fields

        #region Constructor

        public Heartbeat(ISourceEdit sourceEdit, IClientProvider clientProvider)
        {
            // Only null-checked here; Initialize below reads its values.
            _ = sourceEdit ?? throw new ArgumentNullException(nameof(sourceEdit));

            _clientProvider = clientProvider ?? throw new ArgumentNullException(nameof(clientProvider));
            _writeTimer = new Concurrent<System.Timers.Timer>(new System.Timers.Timer());
            _writeTimer.Value.Elapsed += OnWriteTimeElapsed;
            // With AutoReset on, Elapsed fires repeatedly every Interval until Stop is called.
            _writeTimer.Value.AutoReset = true;
            Initialize(sourceEdit);
        }
        #endregion // Constructor



        #region Properties


        /// <summary>
        /// Gets or sets the Logger.
        /// </summary>
        public ILogger Logger
        {
            // A RuntimeLogger is created on first use if no logger was assigned.
            get { return _logger ?? (_logger = new RuntimeLogger()); }
            set { _logger = value; }
        }

        public string ItemName { get; private set; }
        public bool IsEnabled { get; private set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Updates the heart beat.
        /// </summary>
        /// <param name="sourceEdit">The source edit.</param>
        public void UpdateHeartbeat(ISourceEdit sourceEdit)
        {
            if (sourceEdit == null)
            {
                return;
            }
            Logger.Log(LogType.Verbose, 0, "Updating Heartbeat for {0}", _sourceName);
            // Stopping before Initialize keeps a tick from writing while the item name and counter
            // change. If the new settings disable the heartbeat, StartHeartbeat returns early and
            // the timer stays stopped.
            Stop();
            Initialize(sourceEdit);
            StartHeartbeat();
        }

        /// <summary>
        /// Starts the heartbeat.
        /// </summary>
        public void StartHeartbeat()
        {
            if (!IsEnabled)
                return;
            Logger.Log(LogType.Info,
                       0,
                       "Starting Heartbeat for Opc Source: {0} on ItemId: {1} with time interval of {2} minutes.",
                       _sourceName,
                       ItemName,
                       _writeInterval);
            // For example, a WriteInterval of 5 gives 5000 ms. System.Timers.Timer rejects an
            // interval of zero or less, so such a WriteInterval makes this setter throw.
            _writeTimer.Value.Interval = _writeInterval * MillisecondPerSec;
            _writeTimer.Value.Start();
        }

        /// <summary>
        /// Stops the heartbeat timer.
        /// </summary>
        public void Stop()
        {
            Logger.Log(LogType.Info,
                       0,
                       "Stopping heartbeat timer for ItemId: {0}  on Source: {1}.",
                       ItemName,
                       _sourceName);
            _writeTimer.Value.Stop();
        }
        #endregion Methods

        /// <summary>
        /// System.Timers.Timer raises Elapsed on thread-pool threads, so a slow write could overlap
        /// the next tick; this lock serializes the writes and the counter updates.
        /// </summary>
        private readonly object _writeLock = new object();

        private void Initialize(ISourceEdit sourceEdit)
        {
            _sourceName = sourceEdit.Name;
            ItemName = sourceEdit.HeartbeatItemName;
            _writeInterval = sourceEdit.WriteInterval;
            IsEnabled = sourceEdit.EnableHeartbeat;
            // Each reinitialization restarts the sequence at 0.
            _valueToWrite = 0;
        }

        private void OnWriteTimeElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (_writeLock)
            {
                var result = _clientProvider.WriteValue(ItemName, _valueToWrite.ToString());
                // A failed write returns before the counter changes, so the same value is retried
                // on the next tick.
                if (!result.Succeeded)
                {
                    Logger.Log(LogType.Info,
                              0,
                              $"Error occurred while writing heartbeat value of {_valueToWrite} on Source: {_sourceName} and ItemId: {ItemName} attribute. please make the attribute name is same as it is on OpcDa. Error Detail: {result.Error}");
                    return;
                }

                Logger.Log(LogType.Verbose,
                           0,
                           $"Heartbeat value of {_valueToWrite} for Source: {_sourceName} is written on ItemId: {ItemName}.");

                // After 9 is written the counter resets, so successive successful ticks write 0,
                // 1, …, 9, 0, 1, and so on.
                if (_valueToWrite >= 9)
                {
                    _valueToWrite = 0;
                    return;
                }

                _valueToWrite++;
            }
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The timer is released only on the explicit Dispose path.
            if (!disposing)
                return;

            if (_writeTimer.Value != null)
            {
                _writeTimer.Value.Stop();
                _writeTimer.Value.Dispose();
            }
        }
        #endregion // IDisposable Support
    }
}
