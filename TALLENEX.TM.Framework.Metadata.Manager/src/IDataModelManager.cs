/*
 * Declares the full set of data-model operations a manager exposes, grouped by model object:
 * relationships, entities, schemas, attribute groups and attributes, plus a current Schema and
 * transaction calls. Most object kinds have parallel Add, Remove, Create and Drop members, and
 * several have Copy members. The interface fixes only signatures, so the meaning of each family
 * and any call order come from the implementing class.
 */
using System.Collections.Generic;
using TALLENEX.TM.Framework.DDL;

namespace TALLENEX.TM.Framework.Metadata.Manager
{
    public interface IDataModelManager
    {
        #region Members

        #region Relationship

        bool RemoveRelationship(Relationship relationship);
        bool DropRelationship (Relationship relationship);
        /// <summary>
        /// The relationship is built from a parent entity and one child attribute, not from two
        /// entities.
        /// </summary>
        Relationship AddRelationship(Entity parentEntity, Attribute childAttribute);
        Relationship CreateRelationship(Relationship relationship);
        /// <summary>
        /// Unlike CopyEntity, this copy takes an explicit target schema.
        /// </summary>
        Relationship CopyRelationship(Relationship relationship, Schema toSchema);
        #endregion Relationship

        #region Entity

        bool RemoveEntity (Entity entity);
        Entity AddEntity (string entityName);
        Entity CopyEntity(Entity entity);
        /// <summary>
        /// The two overloads differ only in the target: a specific attribute group, or an entity.
        /// </summary>
        Attribute CopyAttribute(Attribute attribute, AttributeGroup to);
        Attribute CopyAttribute(Attribute attribute, Entity to);
        AttributeGroup CopyAttributeGroup(AttributeGroup attributeGroup, Entity to);
        bool DropEntity(Entity entity);
        Entity CreateEntity(Entity entity);

        #endregion Entity

        #region Schema

        Schema OpenSchema(string schemaName);
        bool RemoveSchema(Schema schema);
        /// <summary>
        /// This overload takes no schema argument, so which schema it acts on is up to the
        /// implementation; the same holds for DropSchema().
        /// </summary>
        bool RemoveSchema();
        Schema AddSchema(string schemaName);
        bool DropSchema(Schema schema);
        bool DropSchema();
        Schema CreateSchema(Schema schema);
        #endregion Schema

        #region AttributeGroup

        bool RemoveAttributeGroup(AttributeGroup attributeGroup);
        AttributeGroup AddAttributeGroup(Entity entity, string attributeGroupName);
        bool DropAttributeGroup(AttributeGroup attributeGroup);
        AttributeGroup CreateAttributeGroup(AttributeGroup attributeGroup);
        #endregion AttributeGroup

        #region Attribute

        bool RemoveAttribute(Attribute attribute);
        Attribute AddAttribute (AttributeGroup attributeGroup, string attributeName);
        bool DropAttribute(Attribute attribute);
        Attribute CreateAttribute(Attribute attribute);
        /// <summary>
        /// Both list methods return void, so callers get no per-attribute result or success flag
        /// back.
        /// </summary>
        void CreateAttributes(List<Attribute> attributes);
        void CreateAttributeList(List<Attribute> attributes);
        #endregion Attribute

        #endregion Members

        #region Properties

        Schema Schema { get; }

        #endregion Properties

        #region Transaction management

        /// <summary>
        /// Begin, Commit and Rollback are declared together, but the interface itself does not
        /// require other calls to sit inside a transaction.
        /// </summary>
        void Begin ();
        void Commit ();
        void Rollback();
        #endregion Transaction management
    }
}
