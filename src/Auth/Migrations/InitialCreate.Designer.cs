using Auth.API.Context;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Auth.Migrations
{
    /// <summary>
    /// Migration
    /// </summary>
    /// <seealso cref="Migration" />
    [DbContext(typeof(AuthContext))]
    [Migration("20211111034340_InitialCreate")]
    public partial class InitialCreate : Migration
    {
    }
}
