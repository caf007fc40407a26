using System;
using System.Collections.Generic;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.WebApp;

namespace SelraNia.Server.Logic
{
    public class FieldLogic
    {
        public Field GetField(long fieldID)
        {
            return FieldCache.GetField(fieldID);
        }

        public List<Field> GetFieldsByIDs(long[] fieldIDs)
        {
            return FieldCache.Cache.GetEntities(fieldIDs);
        }

        public List<Field> GetFields(EntityIDDataSet idDS)
        {
            return FieldCache.Cache.GetEntities(idDS).ConvertAll(entity => (Field)entity);
        }

        public Field CreateField(CreateFieldStruct details) => throw new NotImplementedException();

        /// <summary>
        /// Sets the field's details (FieldAPI passes the Open API's FieldDetails).
        /// </summary>
        public Field SetFieldDetails(long fieldID, FieldDetails details) => throw new NotImplementedException();

        public Field SetAccessRightMulti(long fieldID, long[] principalIDs, FieldAccessRightsEnum[] accessRights) => throw new NotImplementedException();

        public Field RemoveAccessRightMulti(long fieldID, long[] principalIDs) => throw new NotImplementedException();

        public EntityIDDataSet GetLookupFieldsByLookupParent(long lookupParentID) => throw new NotImplementedException();

        public EntityIDDataSet GetPublicFields() => throw new NotImplementedException();
    }
}
