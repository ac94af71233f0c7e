/*
 * Pairs a job identifier with a typed payload of any type.
 */
using System;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public class ObservableResponse<T>
    {
        public Guid JobId { get; set; }
        public T Payload { get; set; }
    }
}
