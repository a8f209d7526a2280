// Stand-in for the questionnaire library's resource helper (TSQuestionnaireLib.Helpers.QuestionnaireResourceHelper):
// it keeps the host callbacks it is given; the survey itself is not part of this tree.
using TSQuestionnaireLib.Service;

namespace TSQuestionnaireLib.Helpers
{
    public static class QuestionnaireResourceHelper
    {
        /// <summary>
        /// The host callbacks installed last; null until SetPlatformMethods is called.
        /// </summary>
        public static IPlatformMethods PlatformMethods { get; private set; }

        public static void SetPlatformMethods(IPlatformMethods platformMethods)
        {
            PlatformMethods = platformMethods;
        }
    }
}
