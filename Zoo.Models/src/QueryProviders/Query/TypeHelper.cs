using System;
using System.Collections.Generic;
using System.Linq;

namespace Zoo.Models.QueryProviders.Query
{
    internal static class TypeHelper
    {
        /// <summary>
        /// The T of the IEnumerable&lt;T&gt; that seqType is or implements, else seqType itself.
        /// </summary>
        internal static Type GetElementType(Type seqType)
        {
            Type enumerable = seqType.IsGenericType && seqType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? seqType
                : seqType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable == null ? seqType : enumerable.GetGenericArguments()[0];
        }
    }
}
