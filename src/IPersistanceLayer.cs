/*
 * Abstracts a key-value preferences store. Each typed getter takes a default value, and changes go
 * through an editor returned by Edit, whose put and remove methods return the editor so that calls
 * can chain before Commit.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Viewer
{
	public interface IPersistanceLayer
    {
        
        int GetInt(string key, int defVal);
        long GetLong(string key, long defVal);
        string GetString(string key, string defVal);
        bool GetBool(string key, bool defVal);
        /// <summary>
        /// When no default is passed, the fallback is default(DateTime), which is
        /// DateTime.MinValue.
        /// </summary>
        DateTime GetDateTime(string key, DateTime defVal = default(DateTime));
        ICollection<string> GetStringSet(string key, ICollection<string> defVal);
        bool HasKey(string key);
		IPersistanceLayerEditor Edit();
    }

	public interface IPersistanceLayerEditor
	{
			IPersistanceLayerEditor PutInt(string key, int val);
		IPersistanceLayerEditor PutLong(string key, long val);
		IPersistanceLayerEditor PutString(string key, string val);
		IPersistanceLayerEditor PutStringSet(string key, ICollection<string> values);
		IPersistanceLayerEditor PutBool(string key, bool val);
		IPersistanceLayerEditor PutDateTime(string key, DateTime val);
		IPersistanceLayerEditor RemoveKey(string key);

		void Commit();
	}
}
