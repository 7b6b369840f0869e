/*
 * Holds one to-do entry of a workflow as a plain data class with public get/set properties and no
 * logic, so callers fill and read it directly. Its properties fall into groups: the workflow
 * instance and the user who began it, the flow definition, the current step's Prcs values and
 * flags, and eight action triples. Each triple shares a name prefix and ends in a base string, a
 * Title and a URL. Nothing is initialized, so any string not set stays null and any number stays
 * zero.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace Brasator.FlowCore.Developer
{
    /// <summary>
    /// 工作流 辅助类
    /// </summary>
    public class FlowToDo
    {
        public long WorkflowId { get; set; }
        public string WorkflowName { get; set; }
        public int FlowType { get; set; }
        public string BeginUser { get; set; }
        public string BeginUserName { get; set; }
        public string BeginDeptName { get; set; }

        /// <summary>
        /// FlowId is an int while WorkflowId is a long, so the two ids have different ranges and
        /// cannot be swapped for each other without a cast.
        /// </summary>
        public int FlowId { get; set; }
        public string FlowName { get; set; }
        public int RuleOther { get; set; }
        public string TitleItem { get; set; }



        public int PrcsId { get; set; }

        public int FlowPrcs { get; set; }

        /// <summary>
        /// PrcsTime and NowTime are strings rather than DateTime, so no format is enforced here and
        /// any parsing falls to the code that reads them.
        /// </summary>
        public string PrcsTime { get; set; }

        public string PrcsName { get; set; }

        public int TimeOut { get; set; }

        public int HostFlag { get; set; }

        public int TopFlag { get; set; }

        public int PrcsFlag { get; set; }

        public string SortName { get; set; }

        public string NowTime { get; set; }

        /// <summary>
        /// Execute opens the eight triples: Execute, Forward, TurnBack, Entrust, CommentDone,
        /// FreeComplete, DataComplete and Delete. Adding an action means adding all three of its
        /// properties.
        /// </summary>
        public string Execute { get; set; }

        public string ExecuteTitle { get; set; }

        public string ExecuteURL { get; set; }

        public string Forward { get; set; }

        public string ForwardTitle { get; set; }

        public string ForwardURL { get; set; }

        public string TurnBack { get; set; }

        public string TurnBackTitle { get; set; }

        public string TurnBackURL { get; set; }

        public string Entrust { get; set; }

        public string EntrustTitle { get; set; }

        public string EntrustURL { get; set; }

        public string CommentDone { get; set; }

        public string CommentDoneTitle { get; set; }

        public string CommentDoneURL { get; set; }

        public string FreeComplete { get; set; }

        public string FreeCompleteTitle { get; set; }

        public string FreeCompleteURL { get; set; }

        public string DataComplete { get; set; }

        public string DataCompleteTitle { get; set; }

        public string DataCompleteURL { get; set; }

        public string Delete { get; set; }

        public string DeleteTitle { get; set; }

        public string DeleteURL { get; set; }
    }
}
