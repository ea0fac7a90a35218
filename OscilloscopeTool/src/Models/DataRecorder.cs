/*
 * Writes timed channel samples to a CSV file. StartRecording opens the file and writes a header
 * built from ChannelNames, RecordData copies each sample into a buffer, and buffered rows are
 * written in batches of 100 or when StopRecording runs. The writer and the buffer are only touched
 * under one lock, so samples from another thread cannot interleave with a flush or with closing.
 * Rows are formatted from ChannelNames when they are flushed, not when they arrive, so changing
 * ChannelNames after the header is written shifts the columns against it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.IO;

namespace OscilloscopeTool.Models
{
    /// <summary>
    /// One buffered sample: the time it was taken plus channel name to value.
    /// </summary>
    public class DataRecord
    {
        public DateTime Timestamp { get; set; }
        public Dictionary<string, double> ChannelData { get; set; } = new Dictionary<string, double>();
    }
    public class DataRecorder : IDisposable
    {
        private StreamWriter _writer;
        private readonly object _fileLock = new object();
        private bool _isRecording;
        private string _currentFilePath;
        private readonly List<DataRecord> _buffer = new List<DataRecord>();
        /// <summary>
        /// At 100 samples a second, for example, this writes to the file about once a second.
        /// </summary>
        private const int BUFFER_FLUSH_SIZE = 100;

        /// <summary>
        /// The columns after the time stamp, in order; the view model sets its channel names.
        /// </summary>
        public string[] ChannelNames = Enumerable.Range(1, 40).Select(i => $"CH{i}").ToArray();

        public bool IsRecording => _isRecording;
        public string CurrentFile => _currentFilePath;

        public event EventHandler<string> RecordingStarted;
        public event EventHandler<string> RecordingStopped;

        public void StartRecording(string filePath = null)
        {
            // Checked before the lock, so a second start while recording keeps the open file.
            if (_isRecording) return;

            lock (_fileLock)
            {
                // The generated name has no folder, so the file lands in the process's current
                // directory.
                _currentFilePath = filePath ?? GenerateFileName();
                // false overwrites an existing file of the same name instead of appending to it.
                _writer = new StreamWriter(_currentFilePath, false, Encoding.UTF8);

                // 写入CSV文件头
                WriteFileHeader();

                // Set only after the header is written, so RecordData drops samples until then.
                _isRecording = true;
                RecordingStarted?.Invoke(this, _currentFilePath);
            }
        }

        public void StopRecording()
        {
            if (!_isRecording) return;

            lock (_fileLock)
            {
                _isRecording = false;

                // 将缓冲区中剩余的数据写入文件
                FlushBufferToFile();

                _writer?.Flush();
                _writer?.Close();
                _writer = null;

                RecordingStopped?.Invoke(this, _currentFilePath);
            }
        }

        public void RecordData(Dictionary<string, double> channelData, DateTime timestamp)
        {
            if (!_isRecording) return;

            lock (_fileLock)
            {
                // The dictionary is copied so later changes by the caller don't alter a buffered
                // sample.
                var record = new DataRecord
                {
                    Timestamp = timestamp,
                    ChannelData = new Dictionary<string, double>(channelData)
                };

                _buffer.Add(record);

                // 当缓冲区达到指定大小时，将数据写入文件
                if (_buffer.Count >= BUFFER_FLUSH_SIZE)
                {
                    // The 100th buffered sample writes all 100 rows and empties the buffer.
                    FlushBufferToFile();
                }
            }
        }

        private void FlushBufferToFile()
        {
            // Without a writer the samples stay buffered.
            if (_buffer.Count == 0 || _writer == null) return;

            try
            {
                foreach (var record in _buffer)
                {
                    string line = FormatRecord(record);
                    _writer.WriteLine(line);
                }

                // The buffer is cleared only after every line is written; if writing throws, the
                // error is ignored and the buffer is kept.
                _writer.Flush();
                _buffer.Clear();
            }
            catch (Exception)
            {
            }
        }

        private string FormatRecord(DataRecord record)
        {
            // 创建CSV格式的一行数据
            // 时间戳,各通道值（ChannelNames 的顺序）
            var line = new StringBuilder();
            // Millisecond precision, for example 2024-05-01 13:02:07.045, the same in every
            // culture, as are the values, so the commas only separate columns.
            line.Append(record.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));

            // Always the ChannelNames columns in order to match the header, whatever keys the
            // sample holds.
            foreach (string channelName in ChannelNames)
            {
                // Keys must match ChannelNames exactly, including case.
                double value = record.ChannelData.ContainsKey(channelName) ?
                    record.ChannelData[channelName] : double.NaN;

                // A missing channel becomes NaN and is written as NaN.
                line.Append("," + value.ToString("F6", CultureInfo.InvariantCulture)); // 保留6位小数
            }

            return line.ToString();
        }

        private void WriteFileHeader()
        {
            if (_writer == null) return;

            var headerLine = new StringBuilder("Timestamp");
            foreach (string channelName in ChannelNames)
            {
                headerLine.Append($",{channelName}");
            }

            _writer.WriteLine(headerLine.ToString());
            _writer.Flush();
        }

        private string GenerateFileName()
        {
            // Second resolution: two starts within the same second get the same name.
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            return $"OscilloscopeData_{timestamp}.csv";
        }

        public void Dispose()
        {
            // StopRecording flushes and closes the file while recording; disposing the writer
            // afterwards only acts if one is still set.
            StopRecording();
            _writer?.Dispose();
        }
    }
}
