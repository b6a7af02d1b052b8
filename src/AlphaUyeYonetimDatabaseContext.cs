/*
 * Entity Framework Core context configured entirely by injected options, declaring no entity sets.
 */
using Microsoft.EntityFrameworkCore;

namespace Alpha.UyeYonetim.Context
{
    public class AlphaUyeYonetimDatabaseContext : DbContext
    {
        public AlphaUyeYonetimDatabaseContext(DbContextOptions<AlphaUyeYonetimDatabaseContext> options) : base(options)
        {
       
        }


        /// <summary>
        /// Adds no model configuration of its own.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
           
        }
    }
}
