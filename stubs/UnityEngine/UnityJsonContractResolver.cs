// Stand-in for Unity's serializer rules (the engine is not served by any registry): JSON of the fields Unity serializes (public or [SerializeField], not [NonSerialized]), no properties; an engine object reference is read from its Resources path and never written.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
	internal sealed class UnityJsonContractResolver : DefaultContractResolver
	{
		public static readonly UnityJsonContractResolver Instance = new UnityJsonContractResolver();

		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			ContractResolver = Instance,
			ObjectCreationHandling = ObjectCreationHandling.Replace,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore
		};

		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			List<MemberInfo> members = new List<MemberInfo>();
			for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || (field.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					if (typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
					if (field.IsPublic || field.GetCustomAttribute<SerializeField>() != null) members.Add(field);
				}
			}
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			property.Readable = true;
			property.Writable = true;
			if (typeof(Object).IsAssignableFrom(property.PropertyType))
			{
				property.ShouldSerialize = _ => false;
				property.Converter = ResourcePathConverter.Instance;
			}
			return property;
		}

		protected override JsonObjectContract CreateObjectContract(Type objectType)
		{
			JsonObjectContract contract = base.CreateObjectContract(objectType);
			if (contract.DefaultCreator == null && objectType.IsSerializable && !objectType.IsAbstract)
			{
				// Unity makes a serializable class that has no constructor without arguments without calling any.
				contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
			}
			if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
			{
				contract.OnDeserializedCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
				contract.OnSerializingCallbacks.Add((o, c) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
			}
			return contract;
		}
	}
}
