/*
 * Entity Framework context for Story rows, built from the named FeedBackEntities connection
 * string; OnModelCreating throws, so the model isn't built from code.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace FeedBack.Model
{
    public class FeedBackEntities : DbContext
    {
        public FeedBackEntities()
            : base("name=FeedBackEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        public DbSet<Story> Stories { get; set; }
    }
}
