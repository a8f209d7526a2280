/*
 * Declares an empty class whose constructor does nothing and which holds no state.
 */
using System.ComponentModel.Composition;
using TS.Foundation;

namespace CYSAREX.Implement
{
    public class LocalServiceImpl
    {
        public LocalServiceImpl()
        {

        }
    }
}
