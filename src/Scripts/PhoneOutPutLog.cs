/*
 * Collects every Unity log message with its stack trace in memory and, once per frame, appends
 * them to a text file in the persistent data folder. The file left by the previous run is deleted
 * at start.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;


//将控制台日志输出到手机，开发时打开此组件，出包时关闭此组件
public class PhoneOutPutLog : MonoBehaviour
{
    /// <summary>
    /// Static, so all instances share one buffer; each log message adds two entries, the message
    /// and then its stack trace.
    /// </summary>
    static private List<string> writeTexts = new List<string>();
    private string outPath = null;

    void Start()
    {
        outPath = Application.persistentDataPath + "/pelvabex_ouputLog.txt";
        if(File.Exists(outPath))
        {
            File.Delete(outPath);
        }
        Application.logMessageReceived += handleLog;
    }

    void handleLog(string logString, string stackTrace, LogType type)
    {
        writeTexts.Add(logString);
        writeTexts.Add(stackTrace);
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= handleLog;
    }

    void Update()
    {
        if (writeTexts.Count > 0)
        {
            string[] lines = writeTexts.ToArray();
            foreach (string line in lines)
            {
                using (StreamWriter sw = new StreamWriter(this.outPath, true, Encoding.UTF8))
                {
                    sw.WriteLine(line);
                }
            }
            writeTexts.Clear();
        }
    }
}
