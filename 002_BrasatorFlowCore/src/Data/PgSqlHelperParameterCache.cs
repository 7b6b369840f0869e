/*
 * Keeps a process-wide, synchronized table of PostgreSQL parameter arrays keyed by connection
 * string plus command text, and discovers stored-procedure parameters through
 * NpgsqlHelperParameterCache. CacheParameterSet puts arrays into the table, and
 * GetCachedParameterSet reads entries back as per-element clones, so callers can change parameter
 * values without altering the stored set. The GetSpParameterSet overloads check their input, put a
 * fixed literal prefix in front of the procedure name unless a marker literal already appears in
 * it, and hand the resulting text to discovery. The static constructor creates the table before
 * any member runs, and no shown member sets it to null afterwards.
 */
using System;
using System.Collections;
using System.Data.Common;
using Npgsql;
using System.Runtime.CompilerServices;
using FlowCore;

namespace Brasator.FlowCore.Data
{
  /// <summary>
  /// PgSqlHelperParameterCache provides functions to leverage a
  /// static cache of procedure parameter sets.
  /// </summary>
  public sealed class PgSqlHelperParameterCache
  {
    /// <summary>
    /// Shared by all threads. Hashtable.Synchronized locks each single read or write, so concurrent
    /// callers cannot corrupt the table. Keys are strings and values are NpgsqlParameter arrays.
    /// </summary>
    private static Hashtable paramCache;

    /// <summary>
    /// Private, so the class is only used through its static members.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] private PgSqlHelperParameterCache()
    {
    }

    /// <summary>
    /// Builds the command text by prefixing spName with a fixed literal unless that literal already
    /// occurs in it, so a name that already has the prefix is passed on unchanged. Discovery then
    /// runs with 0 as its fifth argument and no transaction.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] private static NpgsqlParameter[] DiscoverSpParameterSet(NpgsqlConnection connection, string spName, bool includeReturnValueParameter)
    {
      bool flag1 = connection == null;
      if (flag1)
        throw new ArgumentNullException("S fT S7gqX)p8bp|Ś8vv");
      bool flag2 = string.IsNullOrWhiteSpace(spName);
      if (flag2)
        throw new ArgumentNullException("r0Z0l`Hi8gTEZLb8d8}948wv");
      string cmdText = spName;
      bool flag3 = spName.IsNotNullOrEmpty();
      if (flag3)
      {
        string str = "贪髜髜鱄镅髜鱙尻";
        if (spName.IndexOf(str) > -1)
          cmdText = spName;
        else
          cmdText = str + spName;
      }
      return NpgsqlHelperParameterCache.DiscoverSpParameterSet(connection, cmdText, includeReturnValueParameter, false, (byte) 0, (DbTransaction) null);
    }


    /// <summary>
    /// Returns null for null input. Otherwise it fills a new array of the same length with a clone
    /// of each element, so an empty input gives a new empty array and later edits never reach the
    /// originals.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] private static NpgsqlParameter[] CloneParameters(NpgsqlParameter[] originalParameters)
    {
      bool flag = originalParameters == null;
      if (flag)
        return null;
      NpgsqlParameter[] pValue = new NpgsqlParameter[originalParameters.Length];
      for (int index = 0; index < originalParameters.Length; ++index)
        pValue[index] = (NpgsqlParameter) ((ICloneable) originalParameters[index]).Clone();
      return pValue;
    }

    /// <summary>
    /// The key is connectionString + ":" + commandText, so "Host=db" and "get_user" give
    /// "Host=db:get_user". The array reference is stored as given, including null, and replaces any
    /// earlier entry under the same key.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static void CacheParameterSet(string connectionString, string commandText, params NpgsqlParameter[] commandParameters)
    {
      if (connectionString == null || connectionString.Length == 0)
        throw new ArgumentNullException("t'y4n|饌鱤l鼀鱛__禎");
      if (commandText == null || commandText.Length == 0)
        throw new ArgumentNullException("U!X>m閏|髙鱌\\褽质ョ");
      string key = connectionString + ":" + commandText;
      if (paramCache == null)
        return;
      paramCache[key] = commandParameters;
    }

    /// <summary>
    /// The key joins the two strings with a fixed separator literal. A missing key makes the
    /// Hashtable indexer return null, which CloneParameters passes back as null; a found entry
    /// comes back as fresh clones.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static NpgsqlParameter[] GetCachedParameterSet(string connectionString, string commandText)
    {
      if (string.IsNullOrWhiteSpace(connectionString))
        throw new ArgumentNullException("14Q1Ao&逷鱴浃鱴~~8");
      if (string.IsNullOrWhiteSpace(commandText))
        throw new ArgumentNullException("V\"Y\";2s+");
      string key = connectionString + "螈鱍鱎" + commandText;
      if (paramCache != null)
      {
        return PgSqlHelperParameterCache.CloneParameters((NpgsqlParameter[]) paramCache[key]);
      }
      return null;
    }

    /// <summary>
    /// Same as the three-argument overload with includeReturnValueParameter set to false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static NpgsqlParameter[] GetSpParameterSet(string connectionString, string spName)
    {
      return PgSqlHelperParameterCache.GetSpParameterSet(connectionString, spName, false);
    }

    /// <summary>
    /// Creates a connection from the string only for the discovery call. The using block disposes
    /// it when discovery returns or throws, and this method never opens it itself.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] public static NpgsqlParameter[] GetSpParameterSet(string connectionString, string spName, bool includeReturnValueParameter)
    {
      if (string.IsNullOrWhiteSpace(connectionString))
        throw new ArgumentNullException("\r颮L\r鼈" + (char) 513 + "\u0010\0200x");
      if (string.IsNullOrWhiteSpace(spName))
        throw new ArgumentNullException("\u0012攅\u0010鱙\\褙贮 櫚 6\"\\c");
      using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
        return PgSqlHelperParameterCache.DiscoverSpParameterSet(connection, spName, includeReturnValueParameter);
    }

    /// <summary>
    /// Takes a live connection instead of a connection string and leaves its lifetime to the
    /// caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] internal static NpgsqlParameter[] GetSpParameterSet(NpgsqlConnection connection, string spName)
    {
      return PgSqlHelperParameterCache.GetSpParameterSetInternal(connection, spName, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] internal static NpgsqlParameter[] GetSpParameterSet(NpgsqlConnection connection, string spName, bool includeReturnValueParameter)
    {
      return PgSqlHelperParameterCache.GetSpParameterSetInternal(connection, spName, includeReturnValueParameter);
    }


    /// <summary>
    /// The prefix depends on includeReturnValueParameter. When the marker literal is found in
    /// spName, the name is used unchanged; otherwise the prefix goes in front. Discovery gets
    /// byte.MaxValue as its fifth argument. A null result stays null through ?., and any other
    /// result is passed through AsCachedUnique.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] private static NpgsqlParameter[] GetSpParameterSetInternal(NpgsqlConnection connection, string spName, bool includeReturnValueParameter)
    {
      bool flag1 = connection == null;
      if (flag1)
        throw new ArgumentNullException("J\u001D4\u0019)-\t\0\u001Cª8\\");
      bool flag2 = string.IsNullOrWhiteSpace(spName);
      if (flag2)
        throw new ArgumentNullException("[\u0002tµ");
      string prefix = includeReturnValueParameter ? "\0: 5Z\n\n" : "+j5Q\024*sH\0";
      string cmdText = spName;
      bool flag3 = spName.IsNotNullOrEmpty();
      if (flag3)
      {
        if (spName.IndexOf("#l/<s,\027v3") > -1)
          cmdText = spName;
        else
          cmdText = prefix + spName;
      }
      return NpgsqlHelperParameterCache.DiscoverSpParameterSet(connection, cmdText, includeReturnValueParameter, false, byte.MaxValue, (DbTransaction) null)?.AsCachedUnique();
    }

    /// <summary>
    /// Runs once, before the first access to any static member, so paramCache exists before any
    /// cache call.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)] static PgSqlHelperParameterCache()
    {
      PgSqlHelperParameterCache.paramCache = Hashtable.Synchronized(new Hashtable());
    }
  }
}
