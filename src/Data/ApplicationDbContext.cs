/*
 * Entity Framework Core context whose provider and connection come in through injected options; it
 * declares no entity sets.
 */
using Microsoft.EntityFrameworkCore;

namespace AccountableAPI.Data
{
    public class ApplicationDbContext : DbContext
    {
        public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options)
            : base(options)
        {
        }
    }
}
