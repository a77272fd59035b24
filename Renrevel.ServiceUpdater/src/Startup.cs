/*
 * Registers controllers, the job, task and update services, the data controllers, the HTTP
 * callback service and an AppConfig bound from the "AppConfigs" section, then builds a pipeline
 * with Swagger, routing, authorization and controller endpoints.
 */
using Renrevel.ServiceUpdater.DataAccess.DataControllers;
using Renrevel.ServiceUpdater.DataAccess.DataControllers.Jobs;
using Renrevel.ServiceUpdater.DataAccess.DataControllers.Tasks;
using Renrevel.ServiceUpdater.Services.HttpCallbackServices;
using Renrevel.ServiceUpdater.Services.Implementation;
using Renrevel.ServiceUpdater.Services.Interfaces;
using Renrevel.ServiceUpdater.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.OpenApi.Models;

namespace Renrevel.ServiceUpdater
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        private IConfiguration Configuration { get; }
        
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            
            // As singletons, these services keep the transient data controllers and callback
            // service they receive for the app's lifetime, and JobService subscribes to the task
            // service's event only once.
            services.AddSingleton<IJobService, JobService>();
            services.AddSingleton<ITaskService, TaskService>();
            services.AddSingleton<IUpdateManager, UpdateManager>();
            
            services.AddTransient<SqLiteBaseDataController>();
            services.AddTransient<JobDataController>();
            services.AddTransient<TaskDataController>();
            services.AddTransient<HttpCallbackService>();
            
            // Binding happens on first resolve and that one AppConfig instance is returned
            // afterwards, so later configuration changes are not picked up.
            services.AddSingleton<IAppConfig, AppConfig>(e =>
                Configuration.GetSection("AppConfigs").Get<AppConfig>());
            
            
            services.AddSwaggerGen(c => { c.SwaggerDoc("v1", new OpenApiInfo { Title = "Renrevel.ServiceUpdater", Version = "v1" }); });
        }

        /// <summary>
        /// Declaring IUpdateManager here makes the container create that singleton during startup,
        /// before any request arrives, even though the body does not use it.
        /// </summary>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, IUpdateManager _updateManager)
        {
            // Swagger and its UI are enabled in every environment; only the developer exception
            // page depends on Development.
            app.UseSwagger();
            app.UseSwaggerUI(c => c.SwaggerEndpoint("/swagger/v1/swagger.json", "Renrevel.ServiceUpdater v1"));
            
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseRouting();

            app.UseAuthorization();
            
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
