using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Neon.Core.Entities
{
    /// <summary>
    /// The entity templates of the game, read from the entity manifest. A template's spawn ID is its
    /// index in the manifest, which is also how the client's facade manifest is indexed.
    /// </summary>
    public sealed class EntityTable
    {
        private List<INetworkedEntity> _templates = new List<INetworkedEntity>();
        private Dictionary<string, INetworkedEntity> _byName = new Dictionary<string, INetworkedEntity>();
        private Dictionary<string, INetworkedEntity> _byGUID = new Dictionary<string, INetworkedEntity>();

        public int Count { get { return _templates.Count; } }

        /// <summary>
        /// Replaces the table with the manifest's entities: a JSON array of entity objects, each
        /// naming its type in "$type" and carrying its Name, GUID and field values.
        /// </summary>
        public void LoadTypes(string json)
        {
            if (json == null) { throw new ArgumentNullException("json"); }

            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto
            };
            List<INetworkedEntity> entities = JsonConvert.DeserializeObject<List<INetworkedEntity>>(json, settings);
            if (entities == null) { throw new FormatException("The entity manifest holds no entity list"); }

            _templates.Clear();
            _byName.Clear();
            _byGUID.Clear();

            for (int i = 0; i < entities.Count; i++)
            {
                INetworkedEntity entity = entities[i];
                if (entity == null) { throw new FormatException("Entity " + i + " of the manifest is empty"); }

                entity.SpawnID = (uint)i;
                _templates.Add(entity);
                if (!string.IsNullOrEmpty(entity.Name)) { _byName[entity.Name] = entity; }
                if (!string.IsNullOrEmpty(entity.GUID)) { _byGUID[entity.GUID] = entity; }
            }
        }

        public INetworkedEntity FindByName(string name)
        {
            INetworkedEntity entity;
            if (name == null || !_byName.TryGetValue(name, out entity)) { return null; }
            return entity;
        }

        public T FindByName<T>(string name) where T : class, INetworkedEntity
        {
            return FindByName(name) as T;
        }

        public INetworkedEntity FindByGUID(string guid)
        {
            INetworkedEntity entity;
            if (guid == null || !_byGUID.TryGetValue(guid, out entity)) { return null; }
            return entity;
        }

        public T FindByGUID<T>(string guid) where T : class, INetworkedEntity
        {
            return FindByGUID(guid) as T;
        }

        public INetworkedEntity FindBySpawnID(uint spawnID)
        {
            if (spawnID >= _templates.Count) { return null; }
            return _templates[(int)spawnID];
        }

        /// <summary>
        /// A new entity cloned from the template with the given spawn ID, not yet spawned.
        /// </summary>
        public INetworkedEntity Instantiate(uint spawnID)
        {
            INetworkedEntity template = FindBySpawnID(spawnID);
            if (template == null) { throw new ArgumentOutOfRangeException("spawnID", "No entity with spawn ID " + spawnID); }

            INetworkedEntity entity = template.Clone();
            entity.Name = template.Name;
            entity.GUID = template.GUID;
            entity.SpawnID = template.SpawnID;
            entity.NetworkID = new NetworkEntityID(0u);
            return entity;
        }
    }
}
