using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;

namespace ZenlaRia
{
    public enum AppStateType
    {
        /// <summary>
        /// Zero is the default value, so an unset state reads as invalid.
        /// </summary>
        kStateInvalid = 0,
        kMesureState = 1,
        kSimulatorState = 2,
    }


    public enum NodeLevel
    {
        /// <summary>
        /// Levels count up from zero at the root, one step per tree depth.
        /// </summary>
        kRoot = 0,
        kFirst,
        kSecond,
        kThird,
        kFour,
        kFive,
        kSix,
    }


    public interface IBaseForm
    {
        /// <summary>
        /// Receives setup data as a JSON object from Newtonsoft.Json.
        /// </summary>
        void InitializeParam(JObject data);

        bool UpdateParam(string aname);
        void MouseRelease(ButtonData data);

        void InitialAllState();
    }

    //节点类型
    public enum EntityNodeType
    {
        kNone,
        kRobot,
        kPedestal,
        kBench,
        kTool,
        kPath,
        kWorkpiece,
        kOther,
        kObsetruction,
        kSystem,
        kSafePnt,
        kWorkPath,
        kPaintPath,
        kWeldPath,
        kComplexPath,
        kMultPath,
        /// <summary>
        /// Explicitly 99, leaving room for more node types to be added before it.
        /// </summary>
        kPathEnd = 99,
        kPrimitive = kNone,
        kScrew = kBench,
    };

    public class LimitRange
    {
        public double min;
        public double max;

        public LimitRange(double a_min, double a_max)
        {
            min = a_min;
            max = a_max;
        }

        /// <summary>
        /// The limits a new robot joint starts with, joint 1 first; the engine answers each link
        /// update with the model's own limits.
        /// </summary>
        public static List<LimitRange> s_robot_limit = new List<LimitRange>
        {
            new LimitRange(-180, 180),
            new LimitRange(-180, 180),
            new LimitRange(-180, 180),
            new LimitRange(-180, 180),
            new LimitRange(-180, 180),
            new LimitRange(-180, 180),
        };
    }

    public static class DealState
    {
        /// <summary>
        /// The state bar state that keeps the scene locked until the user confirms or cancels.
        /// </summary>
        public const int kError = 0;
    }
}
