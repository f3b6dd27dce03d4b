using System.Collections.Generic;
using XFrame.Util;
using XFrame.Win.Controls;

namespace XFrame.Win.IO4UI{

	/// <summary>
	/// Maps a DatePeriod control to a two-item list, lower bound first, then upper bound.
	/// </summary>
	public class IO4DatePeriod : IInputOutput<DatePeriod>{

		private static IO4DatePeriod m_instance = new IO4DatePeriod();

		public static IO4DatePeriod Instance
		{
			get{ return m_instance; }
		}

		/// <summary>
		/// Always returns two items, with null where a bound is unset. IOProvider can then split it
		/// over a comma-separated name such as "From,To".
		/// </summary>
		public object GetValue(DatePeriod control){

			List<object> list = new List<object>();

		    if (_v.IsNull(control.MinDate)) {
                list.Add(null);
            } else {
                list.Add(control.MinDate);
            }

            if (_v.IsNull(control.MaxDate)) {
                list.Add(null);
            } else {
                list.Add(control.MaxDate);
            }

			return list;
		}

		public void SetValue(DatePeriod control, object value){

			List<object> list = new List<object>();

            if (_v.IsNotNull(value) && value is List<object>) {
                list = new List<object>((List<object>)value);
            }

            // Two nulls are appended to a copy, so that indexes 0 and 1 always exist and the caller's
            // list stays as it is. With a missing, empty or non-list value, both dates are read from null.
            list.Add(null);
            list.Add(null);

			control.MinDate = _c.ToDate(list[0]);
			control.MaxDate = _c.ToDate(list[1]);
		}

		public void ClearValue(DatePeriod control){
			control.MinDate = Define.MIN_DATETIME;
			control.MaxDate = Define.MIN_DATETIME;
		}

		public void Lock(DatePeriod control, bool locked){
			control.Enabled = !locked;
		}

	}

}
