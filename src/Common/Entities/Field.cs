/*
 * Wraps field definitions loaded as FieldDataSet and caches them by field ID. GetField returns
 * null when the store has no such field.
 */
using SelraNia.Common.Cache;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;

namespace SelraNia.Common.Entities
{
    public class Field : Entity
    {
        public Field(FieldDataSet data)
            : base(data)
        {
        }

        public FieldDataTypeEnum DataType
        {
            // Reads the first ABFields row of the loaded data.
            get { return (FieldDataTypeEnum)((FieldDataSet)Data).ABFields[0].DataType; }
        }
    }

    public static class FieldCache
    {
        public static readonly EntityCache<FieldDataSet, Field> Cache = new EntityCache<FieldDataSet, Field>(ds => new Field(ds));

        public static Field GetField(long fieldID)
        {
            return Cache.GetEntity(fieldID);
        }
    }
}
