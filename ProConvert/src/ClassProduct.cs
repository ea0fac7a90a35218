/*
 * Keeps a remaining-use count in user.dat in the application's base directory. Check reads it
 * through getusecount and, for a count from 1 to 9998, lowers it by one and writes it back through
 * setusecount. The count is stored in hex between two '/' characters, with random digits on each
 * side. A missing file, or any failure to read, parse or write it, makes Check return -1.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

/// <summary>
/// 产品类
/// </summary>
static class ClassProduct
{
    /// <summary>
    /// 使用次数文件
    /// </summary>
    const string fn = "user.dat";


    /// <summary>
    /// 获取剩余使用次数
    /// -1 表示没有运行
    /// 0 没有使用次数
    /// else  正常的使用次数
    /// 9999 表示无使用次数限制
    /// </summary>
    /// <returns></returns>
    public static int Check()
    {
        try
        {
            //用户文件被删除，或者不存在。使用次数用尽
            string file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fn);
            if (!File.Exists(file))
            {
                return -1;
            }
            //获取使用次数
            ulong cnt = getusecount();
            // A stored count of 10000 also returns 9999, and nothing is written, so a count this
            // high is never lowered.
            if (cnt >= 9999)
                return 9999;
            //9999以下是正常的剩余使用次数
            //使用次数先行自减再判断是否可以使用
            if (cnt == 0)
            {
                //次数用完，不做任何处理了，直接返回0
                return 0;
            }

            //从1-9998可以正常使用，先行减一
            cnt = cnt - 1;
            //设置使用次数
            setusecount(cnt);
            // A stored 5 is written as 4 and 4 is returned; a stored 1 becomes 0 and returns 0,
            // the same value an already used-up count gives.
            return (int)cnt;
        }
        catch
        {
            return -1;
        }
    }
    /// <summary>
    /// 设置使用次数
    /// </summary>
    /// <param name="n"></param>
    public static void setusecount(ulong n)
    {
        Random rd = new Random();
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < 20; i++)
        {
            sb.Append(rd.NextDouble().ToString());
        }
        sb.Append("/");
        // The count goes in as uppercase hex, so 255 is written as FF.
        sb.Append(n.ToString("X"));
        sb.Append("/");
        for (int i = 0; i < 20; i++)
        {
            sb.Append(rd.NextDouble().ToString());
        }

        string file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fn);
        System.IO.File.WriteAllText(file, sb.ToString());
        return;
    }

    /// <summary>
    /// 获取使用次数
    /// </summary>
    /// <returns></returns>
    public static ulong getusecount()
    {
        string file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fn);
        string txt = System.IO.File.ReadAllText(file);
        // The second piece after splitting on '/' is the hex count; the random padding around it
        // is dropped.
        txt = txt.Split(new char[] { '/' })[1];
        return Convert.ToUInt64(txt, 16);
    }
}
