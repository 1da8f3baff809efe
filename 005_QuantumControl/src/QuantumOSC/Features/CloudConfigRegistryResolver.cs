/*
 * Turns a cloud-supplied registry reference into a hive, a key path and a list of value names,
 * using a default hive supplied by the caller when needed. TryResolve returns null instead of a
 * partial result when the reference, its path or its value is missing or blank. Otherwise it
 * resolves the hive through ParseHive and wraps the single value in a one-element list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace QuantumOSC.Features
{
	/// <summary>
	/// 解析云端配置里提供的注册表定位参数，统一做默认兜底与解析。
	/// </summary>
	[SupportedOSPlatform( "windows" )]
	internal static class CloudConfigRegistryResolver
	{
		internal readonly record struct ResolvedRegistry( RegistryHive Hive, string Path, IReadOnlyList<string> ValueNames );

		/// <summary>
		/// 只读取平台级的注册表定位信息；路径或值名为空时返回 null。
		/// mark: 这里只是设置平台级通用字段。
		/// </summary>
		internal static ResolvedRegistry? TryResolve( CloudRegistryRef cloudRef, RegistryHive defaultHive )
		{
			if( cloudRef == null )
				return null;

			if( string.IsNullOrWhiteSpace( cloudRef.Path ) )
				return null;

			// 当前只读取单个注册表值。
			if( string.IsNullOrWhiteSpace( cloudRef.Value ) )
				return null;

			return new ResolvedRegistry(
				ParseHive( cloudRef.Hive, defaultHive ),
				cloudRef.Path,
				new[] { cloudRef.Value } );
		}

		/// <summary>
		/// mark:把字符串形式的 <c>hive</c>（HKLM/HKEY_LOCAL_MACHINE/…）转换为 <see cref="RegistryHive"/>；
		/// 空值或无效时回退到提供的默认值。
		/// </summary>
		internal static RegistryHive ParseHive( string hive, RegistryHive defaultHive )
		{
			if( string.IsNullOrWhiteSpace( hive ) )
				return defaultHive;

			// Trimming and upper-casing lets " hklm " match "HKLM". Any other hive name, such as
			// HKCR, falls back to the default.
			switch( hive.Trim().ToUpperInvariant() )
			{
				case "HKLM":
				case "HKEY_LOCAL_MACHINE":
					return RegistryHive.LocalMachine;
				case "HKCU":
				case "HKEY_CURRENT_USER":
					return RegistryHive.CurrentUser;
				default:
					return defaultHive;
			}
		}
	}
}
