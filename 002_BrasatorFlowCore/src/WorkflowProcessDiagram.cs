/*
 * Builds fixed connector markup for a workflow diagram as two strings: VML polyline shapes and
 * absolutely positioned HTML arrow divs. GetVml and GetView both replace the two StringBuilders
 * and fill them only when PrcsTo is "ALL_DEPT" and PrcsId is 0. They then copy m_sbDownLine into
 * vmlDiv and m_sbUpLine into vmlLine, so in every other case both outputs are empty strings.
 * GetVml draws in orange with arrows at left 150px, and GetView uses GetLineColor's color with
 * arrows at left 700px.
 */
using System;
using System.Text;

namespace Brasator.FlowCore
{
    /// <summary>
    /// 查看工作流图。
    /// </summary>
    public class WorkflowProcessDiagram
    {
        #region 本地化文件

        public string LocalizerConditionMessage;
        public string LocalizerOpenFormsCreate;
        public string LocalizerOpenFormsCollect;
        public string LocalizerAttributes;
        public string LocalizerFinish;
        public string LocalizerSet;

        #endregion

        #region 属性
        
        public string PrcsIdList { get; set; }

        public int FlowId { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// 当前流程Id
        /// </summary>
        public int PrcsId { get; set; }

        /// <summary>
        /// 下一步流程Id
        /// </summary>
        public int NextPrcsId { get; set; }

        /// <summary>
        /// 流程名称
        /// </summary>
        public string PrcsName { get; set; }

        public string PrcsTo { get; set; }

        public int SetLeft { get; set; }

        public int SetTop { get; set; }

        public string FormsTitle { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 步骤数
        /// </summary>
        public int PrcsCount { get; set; }

        /// <summary>
        /// 查看
        /// </summary>
        public bool IsView { get; set; }

        /// <summary>
        /// 是否子流程
        /// </summary>
        public bool IsChildFlow { get; set; }
        
        #endregion

        /// <summary>
        /// Receives the three VML shapes and is returned through vmlLine.
        /// </summary>
        private StringBuilder m_sbUpLine = new StringBuilder();

        /// <summary>
        /// Receives the arrow divs and is returned through vmlDiv.
        /// </summary>
        private StringBuilder m_sbDownLine = new StringBuilder();

        public WorkflowProcessDiagram()
        {
        }

        #region Method
        /// <summary>
        /// VML代码方法
        /// </summary>
        /// <param name="vmlDiv"></param>
        /// <param name="vmlLine"></param>
        public void GetVml(ref string vmlDiv, ref string vmlLine)
        {
            // Fresh builders on every call mean that calling GetVml twice, or after GetView, never
            // accumulates output.
            this.m_sbUpLine = new StringBuilder();
            this.m_sbDownLine = new StringBuilder();
            // This is the only case that draws anything; the comparison is ordinal and
            // case-sensitive.
            if (PrcsTo == "ALL_DEPT" && PrcsId == 0)
            {
                this.BuildVmlLines();
            }
            vmlDiv = this.m_sbDownLine.ToString();
            vmlLine = this.m_sbUpLine.ToString();
        }

        public void GetView(ref string vmlDiv, ref string vmlLine)
        {
            this.m_sbUpLine = new StringBuilder();
            this.m_sbDownLine = new StringBuilder();
            if (PrcsTo == "ALL_DEPT" && PrcsId == 0)
            {
                this.BuildViewLines();
            }
            vmlDiv = this.m_sbDownLine.ToString();
            vmlLine = this.m_sbUpLine.ToString();
        }

        private void BuildVmlLines()
        {
            // 420 iterations: j = 0 writes the three shapes, and j = 1 to 419 write 419 arrow
            // divs.
            int num = 420;
            for (int j = 0; j < num; j++)
            {
                if (j == 0)
                {
                    // The shapes are a horizontal line from x 0 to 935 at y 70 with a classic
                    // start arrow, a short stub from x 920 to 935 at y 415, and a vertical line at
                    // x 935 joining y 415 to y 70.
                    this.m_sbUpLine.Append(@"<v:shape id='line_1_2' coordsize = '925,1126' type='polyline' style='position:absolute;color:#000000;width:1px;height:1px;z-index:1; visibility: visible;' fillcolor=Orange filled='t' strokecolor=Orange stroked='t' strokeweight='1px'   points = '0,70 935,70'><v:stroke startarrow='classic' startarrowwidth='narrow' startarrowlength='short' /></v:shape>");
                    this.m_sbUpLine.Append(@"<v:shape id='line_1_3' coordsize = '36,1' type='polyline' style='position:absolute;color:#000000;width:1px;height:1px;z-index:1; visibility: visible;' fillcolor=Orange filled='t' strokecolor=Orange stroked='t' strokeweight='1px'   points = '920,415 935,415'><v:stroke startarrow='none' startarrowwidth='narrow' startarrowlength='short' /></v:shape>");
                    this.m_sbUpLine.Append(@"<v:shape id='line_1_4' coordsize = '1,346' type='polyline' style='position:absolute;color:#000000;width:1px;height:1px;z-index:1; visibility: visible;' fillcolor=Orange filled='t' strokecolor=Orange stroked='t' strokeweight='1px'   points = '935,415 935,70'><v:stroke startarrow='none' startarrowwidth='narrow' startarrowlength='short' /></v:shape>");
                }
                else
                {
                    // top is j*2+190, so the divs sit 2px apart from 192px (j = 1) to 1028px (j =
                    // 419). Each div is 22px tall, so neighbours overlap into one column of ↑
                    // marks.
                    this.m_sbDownLine.Append(@"<div style='position:absolute;left:150px;top:" + (j * 2 + 190) + @"px;width:20px;height:22px;z-index:1;color:Orange;font-size:16px;color:Orange;border:solid 4px white;'><b>↑</b></div>");
                }
            }
        }

        private void BuildViewLines()
        {
            string text = GetLineColor("Orange");
            // 375 iterations give the three shapes plus 374 divs, running from top 192px to 936px.
            int num = 375;
            for (int j = 0; j < num; j++)
            {
                if (j == 0)
                {
                    this.m_sbUpLine.Append(@"<v:shape id='line_1_2' coordsize = '925,1126' type='polyline' style='position:absolute;color:#000000;width:1px;height:1px;z-index:1; visibility: visible;' fillcolor=" + text + @" filled='t' strokecolor=" + text + @" stroked='t' strokeweight='1px'   points = '0,70 935,70'><v:stroke startarrow='classic' startarrowwidth='narrow' startarrowlength='short' /></v:shape>");
                    this.m_sbUpLine.Append(@"<v:shape id='line_1_3' coordsize = '36,1' type='polyline' style='position:absolute;color:#000000;width:1px;height:1px;z-index:1; visibility: visible;' fillcolor=" + text + @" filled='t' strokecolor=" + text + @" stroked='t' strokeweight='1px'   points = '920,415 935,415'><v:stroke startarrow='none' startarrowwidth='narrow' startarrowlength='short' /></v:shape>");
                    this.m_sbUpLine.Append(@"<v:shape id='line_1_4' coordsize = '1,346' type='polyline' style='position:absolute;color:#000000;width:1px;height:1px;z-index:1; visibility: visible;' fillcolor=" + text + @" filled='t' strokecolor=" + text + @" stroked='t' strokeweight='1px'   points = '935,415 935,70'><v:stroke startarrow='none' startarrowwidth='narrow' startarrowlength='short' /></v:shape>");
                }
                else
                {
                    this.m_sbDownLine.Append(@"<div style='position:absolute;left:700px;top:" + (j * 2 + 190) + @"px;width:20px;height:22px;z-index:1;color:" + text + @";font-size:16px;color:" + text + @";border:solid 4px white;'><b>↑</b></div>");
                }
            }
        }

        /// <summary>
        /// Returns the fixed value "#ef5", which BuildViewLines uses for fill, stroke and arrow
        /// color.
        /// </summary>
        private string GetLineColor(string color)
        {
            return "#ef5";
        }

        #endregion
    }
}
