/*
 * Declares a static entry point that takes a culture and an agreement name passed by reference,
 * for the end-user license text.
 */
using Microsoft.Extensions.Configuration;
using System.Resources;

namespace Brasator.FlowCore
{
    public class EndUserLicense
    {
        public static string GetAgreementText(string culture, ref string eulaName)
        {
            return null;
        }
    }
}
