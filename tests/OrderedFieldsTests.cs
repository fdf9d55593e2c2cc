/*
 * These xUnit tests pin down how OrderedFields and OrderedFieldsFor behave. They cover the order
 * of SelectedPropertiesMeta, one row per chosen property with labels from Display attributes or
 * the metadata class, the template prefix in box names, binding posted values back, and empty
 * output for missing models. Html builds a helper over a typed ViewDataDictionary the way a host
 * does. Fields wraps one fixed Person in an OrderedFields with whatever property names it is
 * given.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using OrderedFields;
using Xunit;

namespace OrderedFields.Tests
{
    [MetadataType(typeof(PersonMetadata))]
    public class Person
    {
        /// <summary>
        /// The rendered label is expected to be "Full name", so this attribute takes precedence
        /// over "Not used" in PersonMetadata.
        /// </summary>
        [Display(Name = "Full name")]
        public string Name { get; set; }
        public int Age { get; set; }
        /// <summary>
        /// Even with this attribute present, the expected label for City is the plain property
        /// name.
        /// </summary>
        [Display(Name = "")]
        public string City { get; set; }
        /// <summary>
        /// Note has no Display attribute anywhere, so its expected label is "Note".
        /// </summary>
        public string Note { get; set; }
    }

    public class PersonMetadata
    {
        [Display(Name = "Not used")]
        public string Name { get; set; }
        [Display(Name = "Age in years")]
        public int Age { get; set; }
    }

    public class Page
    {
        public OrderedFields<Person> Fields { get; set; }
        /// <summary>
        /// The tests leave Inner null, so m.Inner.Fields checks an expression path that passes
        /// through a null link.
        /// </summary>
        public Page Inner { get; set; }
    }

    class ViewDataContainer : IViewDataContainer
    {
        public ViewDataDictionary ViewData { get; set; }
    }

    public class OrderedFieldsTests
    {
        // Builds the HtmlHelper as the MVC host does for a view.
        static HtmlHelper<TModel> Html<TModel>(TModel model)
        {
            StringWriter writer = new StringWriter();
            // This one dictionary goes to both the context and the container, so a prefix set
            // through html.ViewData reaches the rendering.
            ViewDataDictionary viewData = new ViewDataDictionary<TModel>(model);
            ViewContext viewContext = new ViewContext
            {
                HttpContext = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(writer))),
                ViewData = viewData,
                Writer = writer
            };
            return new HtmlHelper<TModel>(viewContext, new ViewDataContainer { ViewData = viewData });
        }

        static OrderedFields<Person> Fields(params string[] selected)
        {
            // The values stay fixed so expected markup can spell them out; selected passes the
            // order straight through, duplicates and all.
            return new OrderedFields<Person>(new Person { Name = "Ada", Age = 36, City = "London", Note = "x" }, selected);
        }

        [Fact]
        public void SelectedPropertiesMetaKeepsTheChosenOrder()
        {
            Assert.Equal(new[] { "Note", "Name", "Age" }, Fields("Note", "Name", "Age").SelectedPropertiesMeta.Select(p => p.Name));
        }

        [Fact]
        public void RendersOneRowPerChosenPropertyInOrder()
        {
            string html = Html(new Page { Fields = Fields("Note", "City", "Age", "Name") }).OrderedFieldsFor(m => m.Fields).ToString();

            // Each box name joins the expression path, TargetObject and the property name with
            // dots, and the id swaps the dots for underscores.
            Assert.Equal(
                "<tr><td>Note</td><td><input id=\"Fields_TargetObject_Note\" name=\"Fields.TargetObject.Note\" type=\"text\" value=\"x\" /></td></tr>" +
                "<tr><td>City</td><td><input id=\"Fields_TargetObject_City\" name=\"Fields.TargetObject.City\" type=\"text\" value=\"London\" /></td></tr>" +
                "<tr><td>Age in years</td><td><input id=\"Fields_TargetObject_Age\" name=\"Fields.TargetObject.Age\" type=\"text\" value=\"36\" /></td></tr>" +
                "<tr><td>Full name</td><td><input id=\"Fields_TargetObject_Name\" name=\"Fields.TargetObject.Name\" type=\"text\" value=\"Ada\" /></td></tr>",
                html);
        }

        [Fact]
        public void TemplatePrefixStandsOnceInBoxNames()
        {
            HtmlHelper<Page> html = Html(new Page { Fields = Fields("Age") });
            // The prefix is expected to appear exactly once, in front of the expression path. When
            // the expression is the model itself, only TargetObject and the property name follow
            // it.
            html.ViewData.TemplateInfo.HtmlFieldPrefix = "Shop";
            Assert.Contains("name=\"Shop.Fields.TargetObject.Age\"", html.OrderedFieldsFor(m => m.Fields).ToString());

            HtmlHelper<OrderedFields<Person>> self = Html(Fields("Age"));
            self.ViewData.TemplateInfo.HtmlFieldPrefix = "Shop";
            Assert.Contains("name=\"Shop.TargetObject.Age\"", self.OrderedFieldsFor(m => m).ToString());
        }

        [Fact]
        public void PostedBoxesBindBackIntoTargetObject()
        {
            // The form keys match the rendered box names, so DefaultModelBinder walks Fields and
            // then TargetObject to fill Name and Age.
            NameValueCollection form = new NameValueCollection { { "Fields.TargetObject.Name", "Grace" }, { "Fields.TargetObject.Age", "45" } };
            ModelBindingContext bindingContext = new ModelBindingContext
            {
                ModelMetadata = ModelMetadataProviders.Current.GetMetadataForType(null, typeof(Page)),
                ValueProvider = new NameValueCollectionValueProvider(form, CultureInfo.InvariantCulture)
            };

            Page page = (Page)new DefaultModelBinder().BindModel(new ControllerContext(), bindingContext);

            Assert.Equal("Grace", page.Fields.TargetObject.Name);
            Assert.Equal(45, page.Fields.TargetObject.Age);
            // The bound model has no SelectedProperties: shown again, it renders no rows.
            Assert.Equal("", Html(page).OrderedFieldsFor(m => m.Fields).ToString());
        }

        [Fact]
        public void MissingModelsRenderNothingAndTheModelItselfNamesBoxesTargetObject()
        {
            HtmlHelper<Page> html = Html(new Page());
            // A null Fields, or a null Inner along the path, is expected to render nothing rather
            // than throw.
            Assert.Equal("", html.OrderedFieldsFor(m => m.Fields).ToString());
            Assert.Equal("", html.OrderedFieldsFor(m => m.Inner.Fields).ToString());
            // The type arguments are written out because a null expression gives the compiler
            // nothing to infer them from.
            Assert.Throws<ArgumentNullException>(() => html.OrderedFieldsFor<Page, Person>(null));

            // With no prefix and the model itself as the expression, names start directly at
            // TargetObject.
            Assert.Contains("name=\"TargetObject.Age\"", Html(Fields("Age")).OrderedFieldsFor(m => m).ToString());
        }
    }
}
