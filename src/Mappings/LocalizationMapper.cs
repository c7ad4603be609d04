/*
 * Fills marked fields and properties of an object with localized strings, found through
 * reflection. Localize gathers the markers on the object's type, then on its instance fields and
 * properties. For each marker it picks a target member, the object that holds it and a key. It
 * reads the key from Current and assigns the string by reflection. Current must be set before any
 * marker reaches the lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Genesis.Localization.Mappings
{
    public class LocalizationMapper
    {
        public LocalizationPackage Current { get; set; }
        /// <summary>
        /// Written when Current returns null for a key.
        /// </summary>
        public string NullValue { get; set; }
        public LocalizationMapper()
        {
        }

        /// <summary>
        /// Returns null rather than an empty list when there are no markers, so Localize skips the
        /// member with one test. Inherited markers are included.
        /// </summary>
        private List<Attribute> GetMappingAttributes(MemberInfo member)
        {
            object[] attrs = member.GetCustomAttributes(typeof(LocalizableAttribute), true);
            return attrs.Length == 0 ? null : attrs.Cast<Attribute>().ToList();
        }

        /// <summary>
        /// Any member kind other than a field or property yields null, and Localize then skips that
        /// marker.
        /// </summary>
        private object GetMemberValue(object value, MemberInfo member)
        {
            if (member == null)
                return null;
            switch (member.MemberType)
            {
                case MemberTypes.Field:
                    return (member as FieldInfo).GetValue(value);
                case MemberTypes.Property:
                    return (member as PropertyInfo).GetValue(value, null);
            }
            return null;
        }

        public virtual void Localize(object value)
        {
            if (value == null)
                return;
            Type type = value.GetType();
            // A boxed struct fails this test and throws.
            if (!type.IsClass && !type.IsInterface)
                throw new ArgumentException("Значение должно быть классом или интерфейсом", "value");
            // Pairs each marked member with its markers. A null member stands for markers on the
            // type itself, and those are added first.
            List<Tuple<MemberInfo, List<Attribute>>> mappingItems = new List<Tuple<MemberInfo, List<Attribute>>>();
            List<Attribute> attrs;
            if ((attrs = GetMappingAttributes(type)) != null)
                mappingItems.Add(new Tuple<MemberInfo, List<Attribute>>(null, attrs));
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.SetField | BindingFlags.Public | BindingFlags.NonPublic))
                if ((attrs = GetMappingAttributes(field)) != null)
                    mappingItems.Add(new Tuple<MemberInfo, List<Attribute>>(field, attrs));
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.NonPublic))
                if ((attrs = GetMappingAttributes(property)) != null)
                    mappingItems.Add(new Tuple<MemberInfo, List<Attribute>>(property, attrs));
            foreach (Tuple<MemberInfo, List<Attribute>> item in mappingItems)
            {
                MemberInfo member = item.Item1;
                foreach (LocalizableAttribute attr in item.Item2)
                {
                    MemberInfo targetMember;
                    object parent, keyObject;
                    if (attr is LocalizableClassAttribute)
                    {
                        LocalizableClassAttribute cattr = attr as LocalizableClassAttribute;
                        if (member == null)
                        {
                            if ((targetMember = type.GetMember(cattr.Field, MemberTypes.Field | MemberTypes.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault()) == null)
                                continue;
                            // With AutoMapping true or no key, the key joins the type and field:
                            // Field "Text" on App.MainForm gives "App.MainForm.Text".
                            keyObject = cattr.AutoMapping || cattr.Key == null
                                ? string.Format("{0}.{1}", type.FullName, cattr.Field)
                                : cattr.Key;
                            parent = value;
                        }
                        else
                        {
                            // The marked member holds a nested object, and the string goes into
                            // that object's Field member. A null nested object is skipped.
                            parent = GetMemberValue(value, member);
                            if (parent == null)
                                continue;
                            targetMember = parent.GetType().GetMember(cattr.Field, MemberTypes.Field | MemberTypes.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault();
                            if (targetMember == null)
                                continue;
                            // Field okButton on App.MainForm with Field "Text" gives
                            // "App.MainForm.okButton_Text".
                            keyObject = cattr.AutoMapping || cattr.Key == null
                                ? string.Format("{0}.{1}_{2}", type.FullName, member.Name, cattr.Field)
                                : cattr.Key;
                        }
                    }
                    else
                    {
                        // A plain marker on the class names no member to write, so it is skipped.
                        if (member == null)
                            continue;
                        targetMember = member;
                        // Property Title on App.MainForm gets "App.MainForm.Title" unless an
                        // explicit key comes with AutoMapping false.
                        keyObject = attr.AutoMapping || attr.Key == null
                            ? string.Format("{0}.{1}", type.FullName, targetMember.Name)
                            : attr.Key;
                        parent = value;
                    }
                    string resVal;
                    // A key that is not a string must be a boxed int, or the unboxing cast throws.
                    if (keyObject is string)
                        resVal = Current[keyObject as string] ?? NullValue;
                    else
                        resVal = Current[(int) keyObject] ?? NullValue;
                    // The target must accept a string. Markers apply in scan order, so a later
                    // write to the same target replaces an earlier one.
                    if (targetMember.MemberType == MemberTypes.Field)
                        (targetMember as FieldInfo).SetValue(parent, resVal);
                    else
                        (targetMember as PropertyInfo).SetValue(parent, resVal, null);
                }
            }
        }
    }
}
