// Stand-in for ManoMano's marketplace web service (ws.monechelle.com), which can't be reached here: keeps orders in memory and answers its XML format.
using System.Globalization;
using System.Xml.Linq;

namespace ManoManoApi
{
    public class Program
    {
        public static void Main(string[] args) => Build(args).Run();

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var login = app.Configuration["login"] ?? "demo";
            var password = app.Configuration["password"] ?? "secret";
            var orders = new List<XElement>();
            var counter = 1000;

            // Web service calls: GET /?login=..&password=..&method=..&..
            app.MapGet("/", (HttpContext ctx) =>
            {
                var q = ctx.Request.Query;
                string P(string name) => string.IsNullOrEmpty(q[name]) ? null : q[name].ToString();
                if (P("login") != login || P("password") != password)
                    return Reply(ctx, Error("1", "Wrong login or password"));

                lock (orders)
                {
                    var method = P("method");
                    switch (method)
                    {
                        case "get_orders":
                            if (!TryDate(P("date_from"), out var from))
                                return Reply(ctx, Error("2", "Missing or invalid parameter date_from"));
                            return Reply(ctx, Success(orders.Where(o => TryDate((string)o.Element("order_time"), out var t) && t >= from)));

                        case "accept_order":
                        case "refuse_order":
                        {
                            var order = Find(orders, P("order_ref"), "order_ref", out var error);
                            if (order == null) return Reply(ctx, error);
                            order.SetElementValue("status", method == "accept_order" ? "accepted" : "refused");
                            return Reply(ctx, Success(new[] { order }));
                        }

                        case "create_shipping":
                        case "create_refund":
                        {
                            if (method == "create_shipping" && P("tracking_code") == null)
                                return Reply(ctx, Error("2", "Missing parameter tracking_code"));
                            var order = Find(orders, P("manomano_order_id"), "manomano_order_id", out var error);
                            if (order == null) return Reply(ctx, error);
                            var record = new XElement(method == "create_shipping" ? "shipping" : "refund",
                                q.Where(p => p.Key != "login" && p.Key != "password" && p.Key != "method")
                                 .Select(p => new XElement("param", new XAttribute("name", p.Key), p.Value.ToString())));
                            order.Add(record);
                            order.SetElementValue("status", method == "create_shipping" ? "shipped" : "refunded");
                            return Reply(ctx, Success(new[] { order }));
                        }

                        default:
                            return Reply(ctx, Error("4", "Unknown method " + method));
                    }
                }
            });

            // Test helper: place orders, as customers would on the marketplace.
            app.MapPost("/orders", async (HttpContext ctx) =>
            {
                XElement body;
                try { body = await XElement.LoadAsync(ctx.Request.Body, LoadOptions.None, ctx.RequestAborted); }
                catch (System.Xml.XmlException e) { return Reply(ctx, Error("2", "Invalid XML: " + e.Message)); }

                var placed = new List<XElement>();
                lock (orders)
                {
                    foreach (var order in body.Descendants("order").ToList())
                    {
                        if (string.IsNullOrEmpty((string)order.Element("order_ref")))
                        {
                            string id;
                            do id = "M" + ++counter; while (orders.Concat(placed).Any(o => (string)o.Element("order_ref") == id));
                            order.SetElementValue("order_ref", id);
                        }
                        if (string.IsNullOrEmpty((string)order.Element("status")))
                            order.SetElementValue("status", "pending");
                        if (string.IsNullOrEmpty((string)order.Element("order_time")))
                            order.SetElementValue("order_time", DateTime.UtcNow.ToString("s"));
                        orders.RemoveAll(o => (string)o.Element("order_ref") == (string)order.Element("order_ref"));
                        orders.Add(order);
                        placed.Add(order);
                    }
                    return Reply(ctx, Success(placed));
                }
            });

            // Test helper: list everything stored.
            app.MapGet("/orders", (HttpContext ctx) =>
            {
                lock (orders) return Reply(ctx, Success(orders));
            });

            return app;
        }

        static XElement Find(List<XElement> orders, string orderRef, string paramName, out XElement error)
        {
            error = null;
            if (orderRef == null)
            {
                error = Error("2", "Missing parameter " + paramName);
                return null;
            }
            var order = orders.FirstOrDefault(o => (string)o.Element("order_ref") == orderRef);
            if (order == null) error = Error("3", "Unknown order " + orderRef);
            return order;
        }

        static bool TryDate(string text, out DateTime value) =>
            DateTime.TryParse(text, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out value);

        static XElement Success(IEnumerable<XElement> orders) =>
            new XElement("content", new XElement("code", "0"), new XElement("message", "OK"),
                new XElement("datas", orders.Select(o => new XElement(o))));

        static XElement Error(string code, string message) =>
            new XElement("content", new XElement("code", code), new XElement("message", message));

        static IResult Reply(HttpContext ctx, XElement content)
        {
            Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> code {content.Element("code").Value}");
            return Results.Content(content.ToString(SaveOptions.DisableFormatting), "text/xml");
        }
    }
}
