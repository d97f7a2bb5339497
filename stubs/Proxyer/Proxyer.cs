// Stands in for the native engine behind Proxyer (CAD kernel, planner, renderer): a plain stand-in
// that remembers the command begun, accepts every parameter, answers its yes/no questions with true
// and every query with no data.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenlaRia
{
    public class Proxyer
    {
        public static Proxyer Instance { get; } = new Proxyer();

        // The program's CommandType; kept as System.Enum because this project cannot see the program.
        private Enum m_cmd;

        private Proxyer()
        {
        }

        public static Proxyer GetProxy()
        {
            return Instance;
        }

        // JSON text to a token; null for empty or invalid text.
        public static JToken ParseFromString(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                return JToken.Parse(text);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public bool Init(IntPtr windowHandle)
        {
            return true;
        }

        public void AddLog(int level, string message)
        {
        }

        #region commands and data
        public void BeginCmd(Enum cmd, JObject data = null)
        {
            m_cmd = cmd;
        }

        public bool IsCurrentCmd(Enum cmd)
        {
            return m_cmd != null && m_cmd.Equals(cmd);
        }

        public bool BeginContextState(Enum state)
        {
            return true;
        }

        public bool ResetAllContext()
        {
            m_cmd = null;
            return true;
        }

        public void SetCmdParam(string key, string value = "")
        {
        }

        public JObject SetAndGetCmdParam(string key, string value)
        {
            return null;
        }

        public JObject GetCmdParam(string key, string value)
        {
            return null;
        }

        public JObject GetCmdData(string key)
        {
            return null;
        }

        public void SetAppData(string key, object value)
        {
        }

        public JObject GetAppData(string key)
        {
            return null;
        }

        public void SetStateParam(string key, string value)
        {
        }

        public JObject GetStateData(string key)
        {
            return null;
        }

        public void TestCmd()
        {
        }
        #endregion

        #region view and mouse
        public int MousePrePress(int button, int x, int y)
        {
            return 0;
        }

        public void MousePress(int flags, int x, int y) { }
        public void MouseMove(int flags, int x, int y) { }
        public void MouseRelease(int flags, int x, int y) { }
        public void Pan(int dx, int dy) { }
        public void StartRotation(int x, int y) { }
        public void Rotation(int x, int y) { }
        public void Zoom(int x1, int y1, int x2, int y2) { }
        public void ZoomAllView() { }
        public void Select(int xMin, int yMin, int xMax, int yMax) { }
        public void ShiftSelect(int flags) { }
        public void ShiftSelect(int xMin, int yMin, int xMax, int yMax) { }
        public void SetSelection(int mode) { }
        public void SetDefaultView() { }
        public void RedrawView() { }
        public void UpdateView() { }
        public void UpdateCurrentViewer() { }
        public void UpdateAllModelSelection() { }
        #endregion
    }
}
