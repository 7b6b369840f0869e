/*
 * Loads a form's design from FlowFormDao into a WFFormRecord and, when a model was submitted,
 * saves it and loads again so the result shows the saved model. The model is fixed at
 * construction, so every DoGenerateWFFormModel call on one instance saves the same model.
 * WorkFormData holds the record of the latest load.
 */
using Brasator.FlowCore;

namespace ExpressFlow.Data
{
    /// <summary>
    /// 表单设计器：读出表单的设计，保存设计器提交的表单模型
    /// </summary>
    public class WFFlowDesigner
    {
        private readonly string strFlowModel;

        /// <summary>
        /// 设计器提交的表单模型（HTML；null 为没有提交）
        /// </summary>
        public WFFlowDesigner(string strFlowModel = null)
        {
            // Null means there is nothing to save.
            this.strFlowModel = strFlowModel;
        }

        /// <summary>
        /// 最近一次读出的表单
        /// </summary>
        public WFFormRecord WorkFormData { get; private set; }

        /// <summary>
        /// 读出表单的设计（没有该表单时 FormDesignRecord 为 null）
        /// </summary>
        public WFFormRecord DoGenerateWFDesignModel(int intFormId)
        {
            FlowFormData form = null;
            // If the lookup leaves form null, the record gets a null design and an empty culture
            // record.
            FlowFormDao.GetFormModelByFormId(intFormId, ref form);
            WorkFormData = new WFFormRecord
            {
                FormDesignRecord = form,
                FormCultureRecord = form == null ? new MDFormCultureRecord() : MDFormCultureRecord.From(form)
            };
            return WorkFormData;
        }

        /// <summary>
        /// 保存设计器提交的表单模型（表单存在且有提交时），再读出表单
        /// </summary>
        public WFFormRecord DoGenerateWFFormModel(int intFormId)
        {
            WFFormRecord wfFormRecord = DoGenerateWFDesignModel(intFormId);
            // Nothing is saved for a form that does not exist, even when a model was submitted.
            if (wfFormRecord.FormDesignRecord != null && strFlowModel != null)
            {
                // Only the id and the model are set on the data passed to UpdateModel.
                FlowFormDao.UpdateModel(new FlowFormData { FormId = intFormId, FormModel = strFlowModel });
                // Loaded again so the returned record and WorkFormData reflect the saved model.
                wfFormRecord = DoGenerateWFDesignModel(intFormId);
            }
            return wfFormRecord;
        }
    }
}
