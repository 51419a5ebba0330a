/*
 * Serves as the base for bindable models: setters store the value and raise PropertyChanged under
 * the calling property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quant.Common.Models
{
	/// <summary>
	/// 可绑定的实体：属性变化时通知界面；复制出的对象不带原对象的订阅
	/// </summary>
	public class NotifyEntity : BaseEntity, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public override object Clone()
		{
			NotifyEntity entity = (NotifyEntity)base.Clone();
			// MemberwiseClone copies the event delegate too, so without this line a copy would
			// notify the original's subscribers.
			entity.PropertyChanged = null;
			return entity;
		}

		protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
		{
			// The value is stored and the event raised even when the new value equals the old one.
			field = value;
			RaisePropertyChanged(propertyName);
		}

		public void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
