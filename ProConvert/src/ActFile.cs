using System;
using System.Data;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// 动作文件类型
///  V2  新加入特效功能    
///  
/// </summary>
public class ActFile2
{
    /// <summary>
    /// 加载的动作文件路径
    /// </summary>
    private string filepath;
    /// <summary>
    /// 动作文件的总时长
    /// </summary>
    private TimeSpan timelen;
    /// <summary>
    /// 数据总条数
    /// </summary>
    private int datacnt;
    /// <summary>
    /// 动作数据间隔默认
    /// </summary>
    public int interval = 50;

    public ActFile2()
    { }

    public ActFile2(string path)
    {
        // Effect names are set before loading, so they stay set even if loadfile throws on a
        // missing or malformed file.
        this.actnames = "特效1;特效2;特效3;特效4;特效5;特效6;特效7;特效8";
        this.filepath = path;
        loadfile(path);
    }

    /// <summary>
    /// 
    /// 保存所有的数据
    /// </summary>
    public ActDataTable2 actdata { set; get; }
    /// <summary>
    /// 数据总行数
    /// </summary>
    public int DataCount
    {
        // Throws when actdata is null, as it is after the parameterless constructor until a file
        // is loaded or deserialized.
        get { return this.actdata.Rows.Count; }
    }

    /// <summary>
    /// 8/21/21 外部读取总时长
    /// 
    /// </summary>
    [XmlIgnore]
    public TimeSpan Timelen { get; set; }

    /// <summary>
    /// Timelen in the XML file, as an xs:duration: XmlSerializer writes a TimeSpan as an empty
    /// element. An empty element, as older files hold, reads as zero.
    /// </summary>
    [XmlElement("Timelen")]
    public string TimelenXml
    {
        get { return XmlConvert.ToString(Timelen); }
        set { Timelen = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value); }
    }

    /// <summary>
    /// 现在的动作数据的总时长
    /// </summary>
    public TimeSpan Curtime;

    /// <summary>
    /// 动作的名字，
    /// </summary>
    public string actnames;

    /// <summary>
    /// 输出3DOF的动作数据
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public byte[] getdata3(int index)
    {
        byte[] build = new byte[4];
        // A row holds its lengths as comma-separated text in 伸长量, then its effect.
        string[] lens = actdata.Rows[index]["伸长量"].ToString().Split(',');

        build[0] = Convert.ToByte(lens[0]);
        build[1] = Convert.ToByte(lens[1]);
        build[2] = Convert.ToByte(lens[2]);
        build[3] = Convert.ToByte(actdata.Rows[index]["effect"]);
        return build;
    }

    /// <summary>
    /// 输出6DOF的动作数据
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public byte[] getdata6(int index)
    {
        byte[] build = new byte[7];
        string[] lens = actdata.Rows[index]["伸长量"].ToString().Split(',');
        for (int i = 0; i < 6; i++)
        {
            build[i] = Convert.ToByte(lens[i]);
        }
        build[6] = Convert.ToByte(actdata.Rows[index]["effect"]);
        return build;
    }

    /// <summary>
    /// 获取特效命令
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public int geteffect(int index)
    {
        // Rows added by loadfile leave effect empty, so seteffect must have set this row before it
        // is read.
        return Convert.ToInt32(actdata.Rows[index]["effect"]);
    }

    /// <summary>
    /// 设置特效命令
    /// </summary>
    /// <param name="index"></param>
    /// <param name="val"></param>
    public void seteffect(int index,int val)
    {
        var row = actdata.Rows[index];
        row["effect"] = val;
    }

    /// <summary>
    /// 获取十六进制动作的字符串数据
    /// </summary>
    /// <param name="index"></param>
    /// <param name="dof"></param>
    /// <returns></returns>
    public string getcmdstr(int index,int dof = 6)
    {
        string format;
        // Any dof other than 6 gives the 3-axis prefix.
        if (dof == 6)
            format = "@C6:{0},{1:X2}#";
        else
            format = "@C3:{0},{1:X2}#";

        // The effect goes out as at least two uppercase hex digits: fields "1,2,3" with effect 10
        // give "@C6:1,2,3,0A#", and values above 255 give more digits.
        int effect = Convert.ToInt32(actdata.Rows[index]["effect"]);

        return string.Format(format, actdata.Rows[index]["伸长量"],effect);
    }
    /// <summary>
    /// 从xml文件加载实例对象
    /// </summary>
    /// <param name="xmlpath"></param>
    /// <returns></returns>
    public static ActFile2 Deserialize(string xmlpath)
    {
        // Any read or parse failure returns null, so callers must check the result.
        try
        {
            return XMLSerialHelper.Deserialize(xmlpath, typeof(ActFile2)) as ActFile2;
        }
        catch
        {
            return null;
        }
    }
    /// <summary>
    /// 加载动作数据文件
    /// </summary>
    /// <param name="path"></param>
    public void loadfile(string path)
    {
        string[] lines = System.IO.File.ReadAllLines(path);
        // The first line holds the total length in milliseconds after a one-character prefix, e.g.
        // "T120000" gives 2 minutes.
        double ms = double.Parse(lines[0].Substring(1));
        this.Timelen = TimeSpan.FromMilliseconds(ms);
        // The second line gives the row spacing in milliseconds with the same one-character
        // prefix, replacing the default of 50.
        interval = int.Parse(lines[1].Substring(1));
        actdata = new ActDataTable2();
        for (int i = 2; i < lines.Length; i++)
        {
            // Row times come from the spacing, not the file: with a spacing of 50, the fourth line
            // (i = 3) is at 50 ms and the fifth is at 100 ms.
            TimeSpan ts = TimeSpan.FromMilliseconds(interval * (i - 2));
            // Dashes become commas, so the row text is comma-separated as it goes into the command
            // string.
            string fields = lines[i].Replace('-', ',');
            actdata.Rows.Add(ts, fields);
        }
    }
    /// <summary>
    /// 将对象保存为xml文件
    /// </summary>
    /// <param name="filepath"></param>
    /// <returns></returns>
    public bool Savexml(string filepath)
    {
        // Any write failure returns false instead of throwing.
        try
        {
            XMLSerialHelper.Serialize(filepath, this, typeof(ActFile2));
            return true;
        }
        catch
        {
            return false;
        }
    }

}

/// <summary>
/// 8/21/21 v2数据。 动作数据结构
/// </summary>
public class ActDataTable2 : DataTable
{
    /// <summary>
    /// V2 数据结构
    /// </summary>
    public ActDataTable2() : base()
    {
        this.TableName = "data";
        this.Columns.Add("时间", typeof(TimeSpan));
        this.Columns.Add("伸长量", typeof(string));
        this.Columns.Add("effect", typeof(int));
    }

}
