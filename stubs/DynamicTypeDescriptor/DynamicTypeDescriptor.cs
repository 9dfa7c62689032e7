// Replacement for the DynamicTypeDescriptor library, which no package registry serves: a
// per-instance type descriptor whose properties can be hidden or made read-only while the program
// runs, so that a PropertyGrid shows them so after TypeDescriptor.Refresh.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DynamicTypeDescriptor
{
    /// <summary>
    /// Orders a property by category id, then property id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IdAttribute : Attribute
    {
        public IdAttribute(int propertyId, int categoryId)
        {
            PropertyId = propertyId;
            CategoryId = categoryId;
        }

        public int PropertyId { get; }

        public int CategoryId { get; }
    }

    public enum CustomSortOrder
    {
        ById,
        Alphabetical_Ascending
    }

    public static class ProviderInstaller
    {
        /// <summary>
        /// Gives the instance a descriptor of its own and returns it.
        /// </summary>
        public static DynamicCustomTypeDescriptor Install(object instance)
        {
            var parent = TypeDescriptor.GetProvider(instance);
            var descriptor = new DynamicCustomTypeDescriptor(parent.GetTypeDescriptor(instance), instance.GetType());
            TypeDescriptor.AddProvider(new DynamicTypeDescriptionProvider(parent, descriptor), instance);
            return descriptor;
        }

        private class DynamicTypeDescriptionProvider : TypeDescriptionProvider
        {
            private readonly ICustomTypeDescriptor mDescriptor;

            public DynamicTypeDescriptionProvider(TypeDescriptionProvider parent, ICustomTypeDescriptor descriptor) : base(parent)
            {
                mDescriptor = descriptor;
            }

            public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
            {
                return (instance == null) ? base.GetTypeDescriptor(objectType, instance) : mDescriptor;
            }
        }
    }

    public class DynamicCustomTypeDescriptor : CustomTypeDescriptor
    {
        private readonly List<DynamicPropertyDescriptor> mProperties;

        public DynamicCustomTypeDescriptor(ICustomTypeDescriptor parent, Type type) : base(parent)
        {
            // Read from the type, not the instance, so that every public property is here,
            // Browsable(false) ones too.
            mProperties = TypeDescriptor.GetProperties(type).Cast<PropertyDescriptor>()
                .Select(p => new DynamicPropertyDescriptor(p)).ToList();
        }

        public CustomSortOrder PropertySortOrder { get; set; }

        public CustomSortOrder CategorySortOrder { get; set; }

        /// <summary>
        /// The descriptor of the public property of that name, or null.
        /// </summary>
        public DynamicPropertyDescriptor GetProperty(string name)
        {
            return mProperties.FirstOrDefault(p => p.Name == name);
        }

        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        /// <summary>
        /// The properties that carry all the given attributes (a PropertyGrid asks for
        /// Browsable(true)), in the sort orders set.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var properties = mProperties.Where(p => (attributes == null) || attributes.All(a => p.Attributes.Contains(a)));
            properties = (CategorySortOrder == CustomSortOrder.Alphabetical_Ascending)
                ? properties.OrderBy(p => p.Category, StringComparer.CurrentCulture)
                : properties.OrderBy(p => p.Id?.CategoryId ?? int.MaxValue);
            properties = (PropertySortOrder == CustomSortOrder.Alphabetical_Ascending)
                ? ((IOrderedEnumerable<DynamicPropertyDescriptor>)properties).ThenBy(p => p.DisplayName, StringComparer.CurrentCulture)
                : ((IOrderedEnumerable<DynamicPropertyDescriptor>)properties).ThenBy(p => p.Id?.PropertyId ?? int.MaxValue);
            return new PropertyDescriptorCollection(properties.ToArray<PropertyDescriptor>(), true);
        }
    }

    /// <summary>
    /// A property whose Browsable and ReadOnly state can be changed.
    /// </summary>
    public class DynamicPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor mInner;
        private bool mIsBrowsable;
        private bool mIsReadOnly;

        public DynamicPropertyDescriptor(PropertyDescriptor inner) : base(inner)
        {
            mInner = inner;
            mIsBrowsable = inner.IsBrowsable;
            mIsReadOnly = inner.IsReadOnly;
        }

        public IdAttribute Id => (IdAttribute)mInner.Attributes[typeof(IdAttribute)];

        public void SetIsBrowsable(bool isBrowsable)
        {
            mIsBrowsable = isBrowsable;
        }

        public void SetIsReadOnly(bool isReadOnly)
        {
            mIsReadOnly = isReadOnly;
        }

        public override bool IsBrowsable => mIsBrowsable;

        public override bool IsReadOnly => mIsReadOnly;

        /// <summary>
        /// The inner attributes with Browsable and ReadOnly as set here.
        /// </summary>
        public override AttributeCollection Attributes
        {
            get
            {
                var attributes = mInner.Attributes.Cast<Attribute>()
                    .Where(a => !(a is BrowsableAttribute) && !(a is ReadOnlyAttribute))
                    .Concat(new Attribute[] { new BrowsableAttribute(mIsBrowsable), new ReadOnlyAttribute(mIsReadOnly) });
                return new AttributeCollection(attributes.ToArray());
            }
        }

        public override Type ComponentType => mInner.ComponentType;

        public override Type PropertyType => mInner.PropertyType;

        public override bool CanResetValue(object component) => !mIsReadOnly && mInner.CanResetValue(component);

        public override object GetValue(object component) => mInner.GetValue(component);

        public override void ResetValue(object component) => mInner.ResetValue(component);

        public override void SetValue(object component, object value) => mInner.SetValue(component, value);

        public override bool ShouldSerializeValue(object component) => mInner.ShouldSerializeValue(component);
    }
}
