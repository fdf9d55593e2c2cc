/*
 * Prints an HTML table of one Person's fields, in a chosen property order, to the console. Main
 * wraps the Person and the order list in an OrderedFields, makes that the Fields of a PersonPage
 * model, and builds the view plumbing an MVC host would normally supply. Both the ViewContext and
 * the HtmlHelper's container get the same ViewDataDictionary, so OrderedFieldsFor sees that model
 * through either one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Web;
using System.Web.Mvc;
using OrderedFields;

namespace Example
{
    /// <summary>
    /// PersonMetadata lends its attributes to Person, which is how Age gets the label "Age in
    /// years" without an attribute of its own.
    /// </summary>
    [MetadataType(typeof(PersonMetadata))]
    public class Person
    {
        [Display(Name = "Full name")]
        public string Name { get; set; }
        public int Age { get; set; }
        public string City { get; set; }
    }

    public class PersonMetadata
    {
        [Display(Name = "Age in years")]
        public int Age { get; set; }
    }

    public class PersonPage
    {
        public OrderedFields<Person> Fields { get; set; }
    }

    class ViewDataContainer : IViewDataContainer
    {
        public ViewDataDictionary ViewData { get; set; }
    }

    class Program
    {
        static void Main()
        {
            // What the MVC host does for a view: an HttpContext over a writer, a ViewContext and the view's data.
            StringWriter writer = new StringWriter();
            ViewDataDictionary viewData = new ViewDataDictionary<PersonPage>(new PersonPage
            {
                Fields = new OrderedFields<Person>(new Person { Name = "Ada", Age = 36, City = "London" },
                                                   new string[] { "City", "Name", "Age" })
            });
            ViewContext viewContext = new ViewContext
            {
                HttpContext = new HttpContextWrapper(new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(writer))),
                ViewData = viewData,
                Writer = writer
            };
            HtmlHelper<PersonPage> html = new HtmlHelper<PersonPage>(viewContext, new ViewDataContainer { ViewData = viewData });

            Console.WriteLine("<table>");
            // The tests expect one table row per chosen property, each holding a label and a text
            // box, in the order City, Name, Age.
            Console.WriteLine(html.OrderedFieldsFor(m => m.Fields));
            Console.WriteLine("</table>");
        }
    }
}
