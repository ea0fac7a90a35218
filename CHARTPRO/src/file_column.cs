/*
 * Holds one column of numbers read from a file and cuts windows out of it for the chart; in the
 * first column the values are times in milliseconds. getdata picks a window by fractions of the
 * point count. getdata_pro picks one by an index range found with get_start_index and
 * get_end_index, and getdata_pro_time by an index range with the values turned into days. Each
 * clears and refills the shared list_data_temp and list_data_date lists that callers bind straight
 * to a chart, so each call replaces what the previous one left there.
 */
using System;
using System.Collections.Generic;

namespace CHARTPRO
{
    class file_column
    {

        //0:0:0:0 => 0 ms
        public string list_name;
        public List<double> list_data = new List<double>();
        public List<double> list_data_temp = new List<double>();
        public List<string> list_data_string = new List<string>();
        public List<DateTime> list_data_date = new List<DateTime>();
        public double average;
        /// <summary>
        /// Window length used by getdata. It keeps its last value when getdata is passed a rate of
        /// -1, and start_index likewise keeps its value when the start fraction is -1.
        /// </summary>
        public int max_show = 1000;
        public int start_index;
        public int end_index ;
        public float rate;
        /// <summary>
        /// sum, num, average, max_data and min_data are set only by getdata_pro and describe its
        /// last non-empty window.
        /// </summary>
        public double sum;
        public double num;
        public double max_data;
        public double min_data;
        /// <summary>
        /// Throws ArgumentOutOfRangeException on an empty list, while get_end_time returns 0 in
        /// that case.
        /// </summary>
        public double get_start_time()
        {
            return list_data[0];
        }
        public double get_end_time()
        {
            int num_count = list_data.Count;
            if (num_count >= 1)
            {
                return list_data[num_count - 1];
            }
            return 0;
        }
        private DateTime get_time(double milliseconds)
        {
            DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtStart = dtStart.AddMilliseconds(milliseconds);
            // The time of day as it stands in the file, in no time zone.
            return dtStart;
        }
        /// <summary>
        /// The hh field is the hours part only, so whole days drop out: 90061001 ms prints as
        /// 01:01:01.001.
        /// </summary>
        public string MillisecondsToTime(long totalMilliseconds)
        {
            // 构造一个 TimeSpan，使用长整型参数来表示毫秒数
            TimeSpan timeSpan = TimeSpan.FromMilliseconds(totalMilliseconds);

            // 格式化输出
            return timeSpan.ToString(@"hh\:mm\:ss\.fff");
        }

        private string get_time_string(long milliseconds)
        {
            return MillisecondsToTime(milliseconds);
        }
        /// <summary>
        /// Worked case: 500 points with fractions 0.2 and 0.5 give start 100 and length 250, a
        /// window of indices 100–349. A start fraction of 1.0 is pulled back to index 499, leaving
        /// one point.
        /// </summary>
        public void getdata(float start_index_rate, float rate)
        {
            this.list_data_temp.Clear();
            this.list_data_date.Clear();
            int num_count = this.list_data.Count;
            if (start_index_rate >= 1.0f)
            {
                start_index_rate = 1.0f;
            }
            if (start_index_rate != -1)
            {
                this.start_index = (int)(this.list_data.Count * start_index_rate);
            }
            if (this.start_index >= num_count)
            {
                this.start_index = num_count - 1;
            }
            if(rate>=1.0f)
            {
                rate = 1.0f;
            }
            if (rate != -1)
            {

                this.max_show = (int)(num_count * rate);
            }
            this.end_index = this.start_index + this.max_show;
            if (this.end_index >= num_count)
            {
                this.end_index = num_count;
            }
            for (int i = this.start_index; i < this.end_index; i++)
            {
                this.list_data_temp.Add(this.list_data[i]);
                this.list_data_date.Add(get_time((long)this.list_data[i]));
            }
        }
        /// <summary>
        /// A linear scan that returns the first index whose value is at or above the time, or Count
        /// when none is; the result is a clean cut only if the values rise in order. get_end_index
        /// does the same, and its result serves as an exclusive end.
        /// </summary>
        public int get_start_index(double start_time)
        {
            int num_count = this.list_data.Count;
            
            for (int i = 0; i < num_count; i++)
            {
                if (this.list_data[i] >= start_time)
                {
                    return i;
                }
            }
            return num_count;
        }
        public int get_end_index(double end_time)
        {
            int num_count = this.list_data.Count;
            for (int i = 0; i < num_count; i++)
            {
                if (this.list_data[i] >= end_time)
                {
                    return i;
                }
                
            }
            return num_count;
        }
        /// <summary>
        /// Returns with the lists empty and all statistics untouched when the range is empty or
        /// starts past the data; an end past the data is trimmed to Count.
        /// </summary>
        public void getdata_pro(int start_index,int end_index) 
        {
            this.list_data_temp.Clear();
            this.list_data_date.Clear();
            this.list_data_string.Clear();
            int num_count = this.list_data.Count;
            if(start_index>= end_index)
            {
                return;
            }
            if(start_index >= num_count)
            {
                return;
            }
            if (end_index >= num_count)
            {
                end_index = num_count;
            }
            // The extremes are those of this window.
            this.max_data = double.MinValue;
            this.min_data = double.MaxValue;
            this.sum = 0;
            this.num = 0;
            for (int i = start_index; i < end_index; i++)
            {
                this.sum+= this.list_data[i];
                this.list_data_temp.Add(this.list_data[i]);
                if(max_data<this.list_data[i])
                {
                    max_data = this.list_data[i];
                }
                if (min_data > this.list_data[i])
                {
                    min_data = this.list_data[i];
                }
                this.list_data_date.Add(get_time((long)this.list_data[i]));
                this.list_data_string.Add(get_time_string((long)this.list_data[i]));
                this.num += 1.0f;
            }
            // Example: values 2, 4 and 9 give a sum of 15, num of 3 and average of 5.
            this.average = this.sum / this.num;
        }
        public void getdata_pro_time(int start_index, int end_index)
        {
            this.list_data_temp.Clear();
            this.list_data_date.Clear();
            int num_count = this.list_data.Count;
            if (start_index >= end_index)
            {
                return;
            }
            if (start_index >= num_count)
            {
                return;
            }
            if (end_index >= num_count)
            {
                end_index = num_count;
            }
            for (int i = start_index; i < end_index; i++)
            {
                // Dividing by 86,400,000 ms per day gives days, so 43,200,000 ms becomes 0.5.
                // list_data_string is not touched here.
                this.list_data_temp.Add(this.list_data[i] / (1000 * 60 * 60 * 24));
                this.list_data_date.Add(get_time((long)this.list_data[i]));
            }
        }
    }
}
