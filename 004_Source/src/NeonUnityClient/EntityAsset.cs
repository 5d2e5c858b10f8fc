using UnityEngine;
using Newtonsoft.Json;
using System;
using Neon.Core.Entities;

namespace NeonUnityClient
{
    /// <summary>
    /// Base class for all ScriptableObject entity assets in the unity client
    /// </summary>
    [CreateAssetMenu(fileName = "NewEntityAsset", menuName = "Neon/EntityAsset")]
    public class EntityAsset : ScriptableObject, ISerializationCallbackReceiver
    {
        public string TypeName;
        public GameObject Facade;
        public string SerializedInfo;
        public string EntityGUID;

        /// <summary>
        /// Holds the live entity; SerializedInfo is its JSON form kept by Unity.
        /// </summary>
        private INetworkedEntity _entityInstance;

        public object EntityInstance { get { return _entityInstance; } }

        public EntityAsset()
        {

        }

        private bool _isDirty = false;

        /// <summary>
        /// Replaces the instance only when the type changes, so calling it again with the current
        /// type keeps the edited data.
        /// </summary>
        public void ChangeType(Type newType)
        {
            if (_entityInstance == null || _entityInstance.GetType() != newType)
            {
                _entityInstance = (INetworkedEntity)Activator.CreateInstance(newType);
                TypeName = newType.AssemblyQualifiedName;
                MarkDirty();
            }
        }

        public void MarkDirty()
        {
            _isDirty = true;
        }

        /// <summary>
        /// Forces a reserialize even when nothing was marked dirty.
        /// </summary>
        public void UpdateSerialize()
        {
            MarkDirty();
            OnBeforeSerialize();
        }

        public void OnAfterDeserialize()
        {
            // This sometimes fails, because we don't handle backwards compatibility on, say, types.
            // We can ignore that, since the way we reserialize is via OnBeforeSerialize being called
            // on OnValidate, IF marked dirty that is (we set dirty on any change to the inspector)
            try
            {
                var settings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    Formatting = Formatting.Indented
                };
                // TypeNameHandling.Auto reads the $type written by the serializer, which is what
                // rebuilds the concrete entity type.
                _entityInstance = (INetworkedEntity)JsonConvert.DeserializeObject(SerializedInfo, typeof(INetworkedEntity), settings);
            }
            catch
            {
                // OK to ignore this, serialize sequence will wipe out anything broken
                _entityInstance = null;
            }
        }

        /// <summary>
        /// Writes SerializedInfo only when dirty. The asset's name and EntityGUID are copied onto
        /// the entity first, so the stored JSON always matches the asset.
        /// </summary>
        public void OnBeforeSerialize()
        {
            // Only do serializations when something actually changes
            if (!_isDirty)
            {
                return;
            }

            if (_entityInstance != null)
            {
                _entityInstance.Name = this.name;
                _entityInstance.GUID = EntityGUID;

                TypeName = _entityInstance.GetType().AssemblyQualifiedName;
            }
            else
            {
                // With no instance, TypeName is cleared and the serialized JSON is "null".
                TypeName = null;
            }

            try
            {
                var settings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.All,
                    DefaultValueHandling = DefaultValueHandling.Ignore,
                };
                SerializedInfo = JsonConvert.SerializeObject(_entityInstance, settings);
            }
            catch (Exception ex)
            {
                // OK to ignore this, we'll serialize correctly next time
                Debug.LogWarning("Failed to serialize entity: " + ex);
            }

            // Cleared even when serialization failed, so a failed write is not retried until the
            // asset is next marked dirty.
            _isDirty = false;
        }
    }
}
