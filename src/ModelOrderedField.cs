using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Reflection;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Linq.Expressions;
using System.Text;

namespace OrderedFields
{
    /// <summary>
    /// Holds an object and the names of its properties to show, in display order.
    /// </summary>
    public class OrderedFields<T> where T : new()
    {
        string[] SelectedProperties_;
        T TargetObject_;

        public string[] SelectedProperties
        {
            get { return SelectedProperties_; }
            set { SelectedProperties_ = value; }
        }

        public T TargetObject
        {
            get { return TargetObject_; }
            set { this.TargetObject_ = value; }
        }

        public PropertyInfo[] SelectedPropertiesMeta
        {
            get
            {
                PropertyInfo[] selectedPropertiesMeta = new PropertyInfo[SelectedProperties.Length];
                int cnt = 0;
                foreach (string pName in SelectedProperties)
                {
                    // Results keep the order of SelectedProperties, which sets the row order.
                    selectedPropertiesMeta[cnt++] = typeof(T).GetProperty(pName);
                }
                return selectedPropertiesMeta;
            }
        }

        public OrderedFields()
        {
            // A value type's default is non-null and is used as is. A reference type gets a new
            // instance from its parameterless constructor, so TargetObject is never null after
            // this constructor.
            TargetObject = (default(T) != null ? default(T) : Activator.CreateInstance<T>());
            // No properties are selected until SelectedProperties is set, so nothing is rendered.
            SelectedProperties = new string[0];
        }

        public OrderedFields(T targetObject, string[] selectedProperties)
        {
            TargetObject = targetObject;
            SelectedProperties = selectedProperties;
        }
    }

    public static class OrderedFieldsHelper
    {
        /// <summary>
        /// See if a property has user defined display name through DisplayAttribute. if not return null.
        /// </summary>
        private static String retriveDisplayName(System.Reflection.PropertyInfo pi)
        {
            System.Reflection.PropertyInfo localProperty = null;
            // Only the first MetadataTypeAttribute on the declaring class is used to find a buddy
            // property with the same name.
            Object[] localAttributes = pi.DeclaringType.GetCustomAttributes(typeof(MetadataTypeAttribute), true);
            MetadataTypeAttribute meta = null;

            if (localAttributes != null && localAttributes.Length > 0)
                meta = localAttributes[0] as MetadataTypeAttribute;

            ///Get Meta data attribute on class and if any back that class 
            ///<example>
            /// PersonByInternetId2 that has MetadataType = PersonByInternetId 
            ///</example>
            ///Get property on Local class with same name as defined in Metadata.
            if (meta != null)
                localProperty = meta.MetadataClassType.GetProperty(pi.Name);

            // A DisplayAttribute on the property itself takes precedence over one on the metadata
            // class property.
            localAttributes = pi.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), true);
            if (localAttributes.Length > 0)
            {
                return (((DisplayAttribute[])localAttributes)[0].Name);
            }
            else
            {
                // if custom name is given than return it.
                if (localProperty != null)
                {
                    localAttributes = localProperty.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), true);
                    if (localAttributes != null && localAttributes.Length > 0)
                        return (((DisplayAttribute[])localAttributes)[0].Name);
                }
            }

            return (null);
        }

        /// <summary>
        /// Writes one table row with the caption cell and an MVC text box cell.
        /// </summary>
        private static void RenderProperty<Vm>(HtmlHelper<Vm> htmlHelper, StringBuilder sb, string fieldName, string fieldLabel, Object fieldValue)
        {
            sb.Append("<tr>");
            sb.Append("<td>");
            sb.Append(fieldLabel);
            sb.Append("</td>");
            sb.Append("<td>");
            sb.Append(htmlHelper.TextBox(fieldName, fieldValue).ToString());
            sb.Append("</td>");
            sb.Append("</tr>");
        }

        public static MvcHtmlString OrderedFieldsFor<Vm, T>
                                     (this HtmlHelper<Vm> htmlHelper, 
                                     Expression<Func<Vm,OrderedFields<T>>> expression) where T:new()
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            // The box names are built as the expression text plus ".TargetObject." plus the property
            // name, and TextBox puts the template prefix before them, so the posted values bind back
            // into TargetObject. For example, m => m.Fields inside template prefix "Order" gives
            // "Order.Fields.TargetObject.Age".
            string modelName = ExpressionHelper.GetExpressionText(expression);
                
            modelName = modelName.Trim();
            // With an empty expression text, the names start at "TargetObject" (after any prefix).
            if (modelName.Length == 0)
                modelName = "TargetObject";
            else
                modelName += ".TargetObject";

            OrderedFields<T> model = null;
            try
            {
                // Any exception while evaluating the expression, such as a null link in the chain,
                // is swallowed, and the result is treated like a null model.
                model = expression.Compile().Invoke(htmlHelper.ViewData.Model);
            }
            catch { }

            // With no model to read, nothing is rendered, not even an empty table.
            if (model == null)
                return MvcHtmlString.Create(string.Empty);
            
            PropertyInfo[] selectedProperies = model.SelectedPropertiesMeta;
            string[] resolvedFieldLabel = new string[selectedProperies.Length];

            for (int i = 0; i < selectedProperies.Length; i++)
            {   
                string dn = retriveDisplayName(selectedProperies[i]);
                // A null or empty display name falls back to the property name.
                if (string.IsNullOrEmpty(dn))
                    resolvedFieldLabel[i] = selectedProperies[i].Name;
                else
                    resolvedFieldLabel[i] = dn;
            }


            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < selectedProperies.Length; i++)
            {   
                RenderProperty<Vm>(htmlHelper,sb,modelName + "." + selectedProperies[i].Name, resolvedFieldLabel[i],selectedProperies[i].GetValue(model.TargetObject, null));
            }

            return MvcHtmlString.Create(sb.ToString());
        }
    }
}
