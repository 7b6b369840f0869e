/*
 * Plain holder for one note: a numeric id, a subject and a content string, each exposed through a
 * get/set property with no checks.
 */
using System.Reflection.Emit;
namespace Brasator.FlowCore.Office
{
    public class WordPadData
    {
        long wordId;
        public long WordId
        {
        get { return wordId; }
        set { wordId = value; }
        }
        string wordSubject;
        public string WordSubject
        {
        get { return wordSubject; }
        set { wordSubject = value; }
        }
        string wordContent;
        public string WordContent
        {
        get { return wordContent; }
        set { wordContent = value; }
        }
    }
}
