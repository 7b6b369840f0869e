/*
 * Name and code string pair, both null until set, with no other behaviour.
 */
namespace Brasator.FlowCore
{
    public class ListboxItem
    {
        private string _name;
        private string _code;
        public string Name { get => _name; set => _name = value; }
        public string Code { get => _code; set => _code = value; }
    }
}
