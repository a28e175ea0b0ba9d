/*
 * Declares the storage contracts built around CStorageFolder: reflection-based per-property
 * serialize hooks, whole-object Serialize/Deserialize with extra parameters, a uid accessor, and
 * eStags entry tags.
 */
using System;
using System.Reflection;


namespace Storage
{
	public interface IUid
	{
		uint getUid();
	}

	public interface IStorageSerializable
	{
		bool serialize(PropertyInfo propInfo, CStorageFolder folder, System.Object obj);
		bool deserialize(PropertyInfo propInfo, CStorageFolder folder, System.Object obj);
	}

	public interface IDeserialisable
	{
		void Deserialize(CStorageFolder from, params object[] parameters);
		void Serialize(CStorageFolder to, params object[] parameters);
	}

	public enum eStags
	{
		eSTAG_UNKNOWN	=-1,
		eSTAG_FILE		=0,
		eSTAG_FOLDER	,

		/// <summary>
		/// Value tags start at 3, leaving 2 unassigned; eSTAG_MAX comes out as 10.
		/// </summary>
		eSTAG_STR		=3,
		eSTAG_INT		,
		eSTAG_UINT		,
		eSTAG_FLOAT		,
		eSTAG_DOUBLE	,
		eSTAG_INT64		,
		eSTAG_UINT64	,

		eSTAG_MAX		,
	};
}
