// Stand-in for Unity's ISerializationCallbackReceiver (the engine is not served by any registry): called around (de)serialization by JsonUtility and Resources.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();

		void OnAfterDeserialize();
	}
}
