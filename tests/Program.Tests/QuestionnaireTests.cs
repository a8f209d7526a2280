/*
 * Checks that QuestionnaireBack.BackInit installs a ContextHelers object as
 * QuestionnaireResourceHelper.PlatformMethods, and that its language and version calls reach the
 * shared BaseContextHelpers instance.
 */
using System;
using System.Globalization;
using TSCommon;
using TSQuestionnaireLib.Helpers;
using TSQuestionnaireLibBack;
using Xunit;

namespace Program.Tests
{
    public class QuestionnaireTests
    {
        [Fact]
        public void BackInit_InstallsHostMethodsThatReachTheHost()
        {
            QuestionnaireBack.BackInit();

            var methods = Assert.IsType<ContextHelers>(QuestionnaireResourceHelper.PlatformMethods);
            var culture = new CultureInfo("fr-FR");
            var version = new Version(1, 2, 3);
            methods.ChangedLanguage(culture);
            methods.SetVersion(version);

            // Assert.Same compares references, so the shared instance must hold the exact culture
            // and version objects passed in, not equal copies.
            Assert.Same(culture, BaseContextHelpers.Instance().Culture);
            Assert.Same(version, BaseContextHelpers.Instance().Version);
        }
    }
}
