using Microsoft.AspNetCore.Http.Features;

// The host's part: a web app whose controller hands the browser component's requests to the library.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.Configure<FormOptions>(options => options.ValueLengthLimit = int.MaxValue);
var app = builder.Build();
app.MapControllers();
app.Run();
