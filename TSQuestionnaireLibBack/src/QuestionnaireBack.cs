/*
 * Gives the questionnaire library its platform hooks by registering one ContextHelers instance
 * through a single static call.
 */
using TSQuestionnaireLib.Helpers;

namespace TSQuestionnaireLibBack
{
    /// <summary>
    /// 问卷调查反机制。主要用于提供实现IPlatformMethods的方法
    /// </summary>
    public class QuestionnaireBack
    {
        /// <summary>
        /// 用于初始化问卷调查的操作机制
        /// </summary>
        public static void BackInit()
        {
            // ContextHelers has no fields and only forwards to singletons, so each call registers
            // a new, stateless instance.
            QuestionnaireResourceHelper.SetPlatformMethods(new ContextHelers());
        }
    }
}
