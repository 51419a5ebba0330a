using System;

namespace Quant.Common.Models
{
	/// <summary>
	/// 实体基类
	/// </summary>
	public class BaseEntity : ICloneable
	{
		/// <summary>
		/// 浅拷贝：值逐个复制，引用类型的成员与原对象共用
		/// </summary>
		public virtual object Clone()
		{
			return MemberwiseClone();
		}
	}
}
