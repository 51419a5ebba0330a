/*
 * Loads a native library and its dependencies from the application base directory, then hands out
 * the library's exports as typed delegates.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Quant.Core
{
	/// <summary>
	/// 从程序目录加载依赖库和指定的本地库，并把导出函数绑定为委托。库或导出函数不存在时抛出异常。
	/// </summary>
	public class LibraryWrapper
	{
		private readonly IntPtr _handle;

		public LibraryWrapper(string libraryName, string[] dependencies = null)
		{
			if (dependencies != null)
			{
				foreach (var dependency in dependencies)
				{
					// Dependencies are loaded first, in array order, and their handles are not
					// kept.
					NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, dependency));
				}
			}
			_handle = NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, libraryName));
		}

		public T GetUnmanagedFunction<T>(string exportName) where T : Delegate
		{
			// T must match the export's native signature; a wrong delegate type is not detected at
			// this point.
			return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(_handle, exportName));
		}
	}
}
