using System;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Common.Helpers
{
    /// <summary>
    /// Sets on a details value the defaults that a template gives items of a document type.
    /// </summary>
    public class TypeDefaults<T>
    {
        public TypeDefaults(Template template, DocTypeEnum docType) => throw new NotImplementedException();

        public void ApplyDefaults(ref T details) => throw new NotImplementedException();
    }
}
