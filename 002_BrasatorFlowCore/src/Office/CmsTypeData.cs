/*
 * Carries one content type row: CmsTypeDao maps query rows into it and passes it whole to insert
 * and update, using TypeId to build the update filter; name and setting start from
 * ProtectedStrings values.
 */
using FlowCore.Core;
namespace Brasator.FlowCore.Office
{
    public class CmsTypeData
    {
        private int _typeId = 0;
        private string _typeName = ProtectedStrings.Get(29);
        private string _typeSetting = ProtectedStrings.Get(30);
        public int TypeId
        {
            get { return _typeId; }
            set { _typeId = value; }
        }

        public string TypeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }
        public string TypeSetting
        {
            get { return _typeSetting; }
            set { _typeSetting = value; }
        }
    }
}
