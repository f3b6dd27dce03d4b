/*
 * Gives every Control except a Form an IOProperty, kept in a dictionary keyed by control, that
 * names the value key or keys and the group that control reads and writes. SetValues walks a
 * parent's control tree depth-first and pushes matching dictionary entries into controls through
 * IOUtil. GetValues walks the same tree and collects IOUtil's readings back into a dictionary. The
 * object overloads convert between an object and that dictionary through ClassUtil.
 * Comma-separated names map one control to several keys as a list, and check boxes and radio
 * buttons translate between their state and CheckedValue or UncheckedValue.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using XFrame.Util;
using System.Windows.Forms.VisualStyles;
using XFrame.Win.Util;
using System.Collections.Generic;

namespace XFrame.Win.Controls {
    [ProvideProperty("IOProperty", typeof(Control))]
	public class IOProvider : Component, IExtenderProvider {

        private System.ComponentModel.IContainer components = null;

        public IOProvider() {
            InitializeComponent();
        }

        /// <summary>
        /// Adding itself to the container is what gives Container a value, which the ErrorProvider
        /// property needs in order to find a sibling ErrorProvider.
        /// </summary>
        public IOProvider(IContainer container) {
            container.Add(this);

            InitializeComponent();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }

        private System.Windows.Forms.ErrorProvider m_errorProvider = null;
        /// <summary>
        /// The ErrorProvider is looked up lazily among the components of the same container and
        /// then cached. The loop does not stop at a match, so if several are present the last one
        /// found is used. With no container or no ErrorProvider in it, the result is null, and
        /// callers use ?. to skip flagging.
        /// </summary>
        public System.Windows.Forms.ErrorProvider ErrorProvider {
            get {
                if (_v.IsNull(m_errorProvider) && _v.IsNotNull(Container)) {
                    foreach (System.ComponentModel.Component item in Container.Components) {
                        if (item is System.Windows.Forms.ErrorProvider) {
                            m_errorProvider = item as System.Windows.Forms.ErrorProvider;
                        }
                    }
                }

                return m_errorProvider;
            }
        }

		/// <summary>
		/// Only controls with an entry here take part in the tree walks; the designer fills it
		/// through GetIOProperty and SetIOProperty.
		/// </summary>
		private Dictionary<Control, IOProperty> m_properties = new Dictionary<Control, IOProperty>();

		/// <summary>
		/// When the control has no entry, a new default IOProperty is stored before it is returned.
		/// Later reads then get that same instance, so edits made in the property grid persist.
		/// </summary>
		[DisplayName("IO设定")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [Description("读取或设定输入输出规则")]
		public IOProperty GetIOProperty(Control control) {

			IOProperty property = null;
			if (m_properties.ContainsKey(control)) {
				property = m_properties[control];
			}

			if (_v.IsNull(property)) {
				property = new IOProperty();
				this.SetIOProperty(control, property);
			}

			return property;
		}

        [DisplayName("IO设定")]
        [Description("读取或设定输入输出规则")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
		public void SetIOProperty(Control control, IOProperty property) {

			// Removing first turns this into a replace, because Dictionary.Add throws
			// ArgumentException for a key already present.
			if (m_properties.ContainsKey(control)) {
				m_properties.Remove(control);
			}

			m_properties.Add(control, property);
		}

		///<summary>
		///  查找符合名称及分组的IOProperty
		///</summary>
		private IOProperty FindMatchProperty(Control control, string group) {

			if (!m_properties.ContainsKey(control)) {
				return null;
			}

			IOProperty property = m_properties[control];
			// Controls that are disabled, or that fail the name test, are skipped in both
			// directions.
			if (_v.IsNull(property) || !property.Enabled || _v.IsEmpty(property.Name)) {
				return null;
			}

			// A group that passes the IsNotEmpty test must equal property.Group exactly. Otherwise
			// every group matches, which is how the overloads that pass "" reach all controls.
			if (_v.IsNotEmpty(group) && group != property.Group) {
				return null;
			}

			return property;
		}

        /// <summary>
        /// Returns the first control in dictionary enumeration order whose Name and Group are both
        /// exactly equal. Unlike FindMatchProperty, this compares the group directly and ignores
        /// Enabled.
        /// </summary>
        private Control FindMatchControl(string propertyName, string group) {

            if (_v.IsEmpty(propertyName)) {
                return null;
            }

            Control ctlFound = null;
            foreach (KeyValuePair<Control, IOProperty> pair in m_properties) {
                if (pair.Value.Name == propertyName && pair.Value.Group == group) {
                    ctlFound = pair.Key;
                    break;
                }
            }

            return ctlFound;
        }

		#region IExtenderProvider 成员
		/// <summary>
		/// Forms are refused, so the extended property appears only on controls placed inside a
		/// form.
		/// </summary>
		public bool CanExtend(object extendee) {
			if (extendee is Control
				&& !(extendee is IOProvider)
				&& !(extendee is Form)) {
				return true;
			} else {
				return false;
			}
		}

        public void SetValues(Control parent, string group, Dictionary<string, object> values) {
            foreach (Control control in parent.Controls) {
                IOProperty property = FindMatchProperty(control, group);

                if (_v.IsNotNull(property)) {
                    object obj = "";
                    bool found = false;
                    // A name such as "Start, End" is split and trimmed, and the control receives a
                    // list with one slot per name in the same order. Each slot holds the value, or
                    // null when the key is absent or the part is blank; for example, values {End:
                    // d} gives [null, d]. One matching key is enough to set found.
                    if (property.Name.IndexOf(",") >= 0) {
                        string[] names = property.Name.Split(',');
                        List<object> lstObj = new List<object>();
                        for (int i = 0; i < names.Length; i++) {
                            string _name = names[i].Trim();
                            if (_v.IsNotEmpty(_name) && values.ContainsKey(_name)) {
                                lstObj.Add(values[_name]);
                                found = true;
                            } else {
                                lstObj.Add(null);
                            }
                        }

                        obj = lstObj;
                    } else {
                        if(values.ContainsKey(property.Name)){
                            obj = _c.IfNull(values[property.Name]);
                            found = true;
                        }
                    }

                    // When no key matched, the control keeps its current value.
                    if (found) {
                        // The value, as text, is split on commas. The control is set to "Y" for
                        // any part equal to CheckedValue and to "N" for any part equal to
                        // UncheckedValue, and the last matching part decides. For example, "A,B"
                        // with CheckedValue B and UncheckedValue A ends as "Y", and parts that
                        // match neither leave the control unchanged.
                        if (control is RadioButton || control is CheckBox) {
                            string[] values2 = _c.IfNull(obj).Split(',');
                            foreach (string value in values2) {
                                if (value == property.CheckedValue) {
                                    IOUtil.SetValue(control, "Y");
                                }

                                if (value == property.UncheckedValue) {
                                    IOUtil.SetValue(control, "N");
                                }
                            }
                        } else {
                            IOUtil.SetValue(control, obj);
                        }
                    }
                }

                // The walk recurses into every child whether or not the control itself matched, so
                // controls nested in panels are reached.
                this.SetValues(control, group, values);
            }
        }

        /// <summary>
        /// ClassUtil.GetValues turns the object into the key/value dictionary that the tree walk
        /// consumes.
        /// </summary>
        public void SetValues(Control parent, string group, object obj) {
            Dictionary<string, object> values = ClassUtil.GetValues(obj);
            this.SetValues(parent, group, values);
        }

        public void SetValues(Control parent, object obj) {
            this.SetValues(parent, "", obj);
        }

        public void SetValues(Control parent, Dictionary<string, object> values) {
            this.SetValues(parent, "", values);
        }

        /// <summary>
        /// Fills one shared dictionary across the whole recursive walk, so the first control in
        /// tree order to claim a name keeps it.
        /// </summary>
        private void GetValues(Control parent, string group, Dictionary<string, object> values) {
            foreach (Control control in parent.Controls) {
                IOProperty property = FindMatchProperty(control, group);
                if (_v.IsNotNull(property)) {

                    object obj = IOUtil.GetValue(control);
                    string value = _c.IfNull(obj);

                    // A reading of "1", "y" or "Y" maps to CheckedValue, and anything else maps to
                    // UncheckedValue.
                    if (control is RadioButton || control is CheckBox) {
    					if (value == "1" || value.ToUpper() == "Y") {
    						obj = property.CheckedValue;
    					} else {
    						obj = property.UncheckedValue;
    					}

                        value = _c.IfNull(obj);

                        // Check boxes sharing a name are merged into one comma-joined string in
                        // tree order; for example, "A" and then "B" gives "A,B", which the split
                        // in SetValues reverses. The earlier entry is removed so the add below
                        // stores the merged text without raising the duplicate error.
                        if (values.ContainsKey(property.Name)) {
                            string value2 = _c.IfNull(values[property.Name]);
                            if (_v.IsNotEmpty(value2)) {
                                if (_v.IsEmpty(obj)) {
                                    obj = value2;
                                } else {
                                    obj = value2 + "," + value;
                                }
                            }

                            values.Remove(property.Name);
                        }
					}

                    // Each non-null list item is stored under its trimmed name and replaces any
                    // earlier entry. Items beyond the number of names are ignored, and a comma
                    // name whose value is not a list is stored under the full combined name.
                    if (property.Name.IndexOf(",") >= 0 && obj is List<object>) {
                        string[] names = property.Name.Split(',');
                        List<object> objs = (List<object>)obj;
                        for (int i = 0; i < names.Length; i++) {
                            string _name = names[i].Trim();
                            if (_v.IsNotEmpty(_name) && i < objs.Count && _v.IsNotNull(objs[i])) {
                                if (values.ContainsKey(_name)) {
                                    values.Remove(_name);
                                }

                                // This test uses the full comma-joined Name, so it flags the
                                // control only when a key literally equal to that combined name
                                // already exists.
                                if (!values.ContainsKey(property.Name)) {
                                    values.Add(_name, objs[i]);
                                } else {
                                    this.ErrorProvider?.SetError(control, "有相同的属性名称存在");
                                }
                            }
                        }
                    } else {
						if(!values.ContainsKey(property.Name)){
							values.Add(property.Name, obj);
						}else{
                            // The later control with a duplicate name is flagged on the
                            // ErrorProvider, when there is one, and its value is dropped.
                            this.ErrorProvider?.SetError(control, "有相同的属性名称存在");
						}
                    }
                }

                this.GetValues(control, group, values);
            }
        }

        /// <summary>
        /// Each call starts from a fresh dictionary, so results from earlier walks never leak in.
        /// </summary>
        public Dictionary<string, object> GetValues(Control parent, string group) {
            Dictionary<string, object> values = new Dictionary<string, object>();
            this.GetValues(parent, group, values);
            return values;
        }

        public Dictionary<string, object> GetValues(Control parent) {
            return this.GetValues(parent, "");
        }

        /// <summary>
        /// After collecting, ClassUtil.SetValues writes the dictionary onto the given object.
        /// </summary>
        public void GetValues(Control parent, string group, object obj) {
            Dictionary<string, object> values = this.GetValues(parent, group);
            ClassUtil.SetValues(obj, values);
        }

        public void GetValues(Control parent, object obj) {
            this.GetValues(parent, "", obj);
        }

		#endregion
	}

	/// <summary>
	/// Holds the per-control settings edited in the designer. Name is the key or comma-separated
	/// keys, Group filters a walk, Enabled turns both directions off, and CheckedValue and
	/// UncheckedValue are the stored values of a check box or radio button.
	/// </summary>
	public class IOProperty {

        public IOProperty() {
        }

        public IOProperty(string name, string title) {
            this.Name = name;
            this.Title = title;
        }

        /// <summary>
        /// Gives the collapsed property-grid text: "Name: Title" when both are set, otherwise the
        /// two run together, so Name "Amount" with no Title shows "Amount".
        /// </summary>
        public override string ToString() {
            if (_v.IsEmpty(this.Name) || _v.IsEmpty(this.Title)) {
                return String.Format("{0}{1}", this.Name, this.Title);
            }

            return String.Format("{0}: {1}", this.Name, this.Title);
        }

        /// <summary>
        /// It defaults to true, so a newly created property takes part in reads and writes.
        /// </summary>
        private bool m_enabled = true;
        [DefaultValue(true)]
        [Category("UI设定")]
        [Description("读取或设定IO读写是否有效")]
        public bool Enabled {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        private string m_group = "";
        [Description("读取或设定IO读写分组")]
        [DefaultValue("")]
        [Category("UI设定")]
        public string Group {
            get { return m_group; }
            set { m_group = value; }
        }
        
        private string m_name = "";
        [Description("读取或设定IO读写属性名称")]
        [DefaultValue("")]
        [Category("UI设定")]
        public string Name {
            get { return m_name; }
            set { m_name = value; }
        }

        private string m_title = "";
        [Description("读取或设定IO读写栏位标题")]
        [DefaultValue("")]
        [Category("UI设定")]
        public string Title {
            get { return m_title; }
            set { m_title = value; }
        }

        private string m_checkedValue = "";
        [Category("UI设定")]
        [DefaultValue("")]
        [Description("读取或设定选项勾选时对应值，用于checkbox、radiobox")]
        public string CheckedValue {
            get { return m_checkedValue; }
            set { m_checkedValue = value; }
        }

        private string m_uncheckedValue = "";
        [Category("UI设定")]
        [DefaultValue("")]
        [Description("读取或设定选项不勾选时对应值，用于checkbox、radiobox")]
        public string UncheckedValue {
            get { return m_uncheckedValue; }
            set { m_uncheckedValue = value; }
        }
	}
}
