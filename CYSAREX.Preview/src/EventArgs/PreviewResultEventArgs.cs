/*
 * Routed event data that reports the end of a preview load: the IPreview item, its final
 * FileLoadedState, the error kind and a long Take value. Every value is set in the constructor and
 * cannot be changed afterwards.
 */
using System;
using System.Windows;
using TS.ControlLibV2.Enums;
using CYSAREX.Preview.Enums;
using CYSAREX.Preview.Interfaces;

namespace CYSAREX.Preview.EventArgs
{
    public class PreviewResultEventArgs : RoutedEventArgs
    {
        public PreviewResultEventArgs(RoutedEvent id, IPreview item, FileLoadedState state, PreviewErrorType error,
            long take)
        {
            RoutedEvent = id;
            Item = item;
            State = state;
            Error = error;
            Take = take;
        }

        public IPreview Item { get; }

        public FileLoadedState State { get; }

        public PreviewErrorType Error { get; }

        public long Take { get; }
    }
}
