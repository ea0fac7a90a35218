/*
 * Loads a recorded CSV into memory and replays it record by record on a timer. LoadPlaybackFile
 * reads the header into the column names, then turns each later line into a record through
 * ParseRecordLine. StartPlayback starts a thread-pool timer whose PlaybackTick raises DataPlayback
 * for the record at _currentLine and then advances it. _currentLine is shared by the tick, SeekTo
 * and the progress properties, and the tick stops playback once it passes the last record. A load
 * must succeed first, since StartPlayback returns at once on an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace OscilloscopeTool.Models
{
    public class DataPlayer: IDisposable
    {
        private StreamReader _reader;
        private bool _isPlaying;
        /// <summary>
        /// Index of the next record to play, from 0 to TotalRecords; it equals TotalRecords once
        /// every record has been raised.
        /// </summary>
        private int _currentLine;
        private DateTime _playbackStartTime;
        private System.Threading.Timer _playbackTimer;
        private List<DataRecord> _playbackData = new List<DataRecord>();
        private string[] _columns;

        // 公开属性
        public bool IsPlaying => _isPlaying;
        public int TotalRecords => _playbackData.Count;
        public int CurrentRecordIndex => _currentLine;
        /// <summary>
        /// Fraction of records already played: with 200 records and _currentLine at 50 this is
        /// 0.25, and it is 1.0 after the last record; an empty list gives 0 instead of dividing by
        /// zero.
        /// </summary>
        public double PlaybackProgress => TotalRecords > 0 ? (double)_currentLine / TotalRecords : 0;
        // 事件
        public event EventHandler<DataRecord> DataPlayback;
        public event EventHandler PlaybackStarted;
        public event EventHandler PlaybackStopped;
        public event EventHandler<double> ProgressChanged;

        public async Task<bool> LoadPlaybackFile(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                    return false;

                // Old records and position are cleared before the new file is read, so a load that
                // fails does not bring them back; records parsed before a failure stay in the list
                // while false is returned.
                _playbackData.Clear();
                _currentLine = 0;

                using (var reader = new StreamReader(filePath))
                {
                    // The first line is the header; its fields name the columns.
                    var headerLine = await reader.ReadLineAsync();
                    // An empty file leaves headerLine null, so Split throws and the catch returns
                    // false.
                    _columns = headerLine.Split(',');

                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        var record = ParseRecordLine(line);
                        if (record != null)
                        {
                            _playbackData.Add(record);
                        }
                    }
                }

                // A file with a header but no parsable lines counts as a failed load.
                return _playbackData.Count > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // 开始回放
        public void StartPlayback(double speedMultiplier = 1.0)
        {
            // A second start while playing is ignored, as is a start with nothing loaded.
            if (_isPlaying || _playbackData.Count == 0)
                return;

            _isPlaying = true;
            _playbackStartTime = DateTime.Now;
            _currentLine = 0;

            // 创建回放定时器
            var interval = (int)(1000.0 / speedMultiplier); // 根据速度调整间隔
            // The interval sets the period between records: 1.0 gives 1000 ms, 2.0 gives 500 ms,
            // 0.5 gives 2000 ms. A due time of zero raises the first record at once, on a
            // thread-pool thread, so DataPlayback and ProgressChanged handlers run off the UI
            // thread.
            _playbackTimer = new System.Threading.Timer(PlaybackTick, null,
                TimeSpan.Zero, TimeSpan.FromMilliseconds(interval));

            PlaybackStarted?.Invoke(this, EventArgs.Empty);
        }

        // 停止回放
        public void StopPlayback()
        {
            if (!_isPlaying)
                return;

            _isPlaying = false;
            // Disposing the timer stops further ticks; PlaybackTick also reaches this path from
            // the timer's own thread.
            _playbackTimer?.Dispose();
            _playbackTimer = null;

            PlaybackStopped?.Invoke(this, EventArgs.Empty);
        }

        // 设置回放位置
        public void SeekTo(int recordIndex)
        {
            // Out-of-range indexes are ignored without notice; a valid one only moves the
            // position, and a running timer plays from there on its next tick.
            if (recordIndex >= 0 && recordIndex < _playbackData.Count)
            {
                _currentLine = recordIndex;
                ProgressChanged?.Invoke(this, PlaybackProgress);
            }
        }

        // 回放定时器回调
        private void PlaybackTick(object state)
        {
            // The tick after the last record finds _currentLine equal to Count and stops, so
            // playback ends one interval after the final record was raised.
            if (!_isPlaying || _currentLine >= _playbackData.Count)
            {
                StopPlayback();
                return;
            }

            try
            {
                var record = _playbackData[_currentLine];
                // If a handler throws, _currentLine is not advanced, so the next tick raises the
                // same record again; the empty catch keeps the timer running.
                DataPlayback?.Invoke(this, record);

                _currentLine++;
                ProgressChanged?.Invoke(this, PlaybackProgress);
            }
            catch (Exception)
            {
            }
        }

        // 解析数据行
        private DataRecord ParseRecordLine(string line)
        {
            try
            {
                var parts = line.Split(',');
                // Lines with fewer fields than the header are rejected; extra fields are ignored.
                if (parts.Length < _columns.Length) // 时间戳 + 各通道
                    return null;

                // 解析时间戳: the recorder writes the time and the values the same in every culture
                if (!DateTime.TryParse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.None, out var timestamp))
                    return null;

                var record = new DataRecord { Timestamp = timestamp };

                // 解析通道数据
                for (int i = 1; i < _columns.Length; i++)
                {
                    // Channels are named by the header, as the recorder wrote them.
                    var channelName = _columns[i];
                    // A value that fails to parse is left out of ChannelData rather than stored as
                    // zero: with header Time,ROLL,PITCH the line t,1.5,abc yields only ROLL = 1.5.
                    if (double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    {
                        record.ChannelData[channelName] = value;
                    }
                }

                return record;
            }
            catch
            {
                return null;
            }
        }

        // 获取文件信息
        public PlaybackFileInfo GetFileInfo()
        {
            // With nothing loaded the info carries default values: zero records, default DateTimes
            // and a zero duration.
            if (_playbackData.Count == 0)
                return new PlaybackFileInfo();

            return new PlaybackFileInfo
            {
                RecordCount = _playbackData.Count,
                StartTime = _playbackData.First().Timestamp,
                EndTime = _playbackData.Last().Timestamp,
                Duration = _playbackData.Last().Timestamp - _playbackData.First().Timestamp
            };
        }

        public void Dispose()
        {
            // StopPlayback does nothing when playback is not running, so Dispose can be called at
            // any time.
            StopPlayback();
            _reader?.Dispose();
        }
    }

    // 回放文件信息
    public class PlaybackFileInfo
    {
        public int RecordCount { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan Duration { get; set; }
    }
}
