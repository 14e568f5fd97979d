/*
 * Defines the Entity Framework context over an existing database and the two entities it maps:
 * bound users and their stored timetable lessons.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace WeiLorrovan.Models
{
    public class DBEntities : DbContext
    {
        /// <summary>
        /// Reads the connection string named DBEntities from configuration.
        /// </summary>
        public DBEntities()
            : base("name=DBEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Reaching this method throws, so the model must come from a mapping defined outside
            // code rather than from these classes.
            throw new UnintentionalCodeFirstException();
        }

        public DbSet<User> User { get; set; }    
        public DbSet<Timetable> Timetable { get; set; }
    }

    public class Timetable
    {
        public int id { get; set; }
        /// <summary>
        /// openID ties each timetable row to the User with the same openID.
        /// </summary>
        public string openID { get; set; }
        public string day { get; set; }
        public string time { get; set; }
        public string lessonName { get; set; }
        public string teacher { get; set; }
        public string place { get; set; }
        public string week { get; set; }
    }

    public class User
    {
        public int id { get; set; }
        public string openID { get; set; }
        public string stuNo { get; set; }
        public string password { get; set; }
    }
}
