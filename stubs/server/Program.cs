// Stand-in for the company's backend: GET, POST and POST update of an owner's rows, kept in SQLite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.Sqlite;

public static class server
{
    public static void Main(string[] args) { build(args).Run(); }

    // --db FILE (default enterprise.db); the tables of schema.sql are made when the file is new.
    public static WebApplication build(string[] args)
    {
        int i = Array.IndexOf(args, "--db");
        string db = "Data Source=" + (i >= 0 ? args[i + 1] : "enterprise.db");
        using (SqliteConnection c = open(db))
            if (scalar(c, "SELECT count(*) FROM sqlite_master") == 0)
                exec(c, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")), null);
        WebApplication app = WebApplication.CreateBuilder(args).Build();
        app.MapGet("/{table}", (string table, int owner, string where) => answer(db, table, c =>
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            using SqliteCommand cmd = command(c, "SELECT * FROM " + table + " WHERE owner=$owner" + (string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")"), owner);
            using SqliteDataReader r = cmd.ExecuteReader();
            while (r.Read())
                rows.Add(Enumerable.Range(0, r.FieldCount).ToDictionary(k => r.GetName(k), k => r.GetValue(k)));
            return Results.Json(rows);
        }));
        app.MapPost("/{table}", (string table, int owner, JsonElement row) => answer(db, table, c =>
        {
            List<string> cols = columns(c, table, row);
            exec(c, "INSERT INTO " + table + " (owner" + string.Concat(cols.Select(k => ",\"" + k + "\"")) + ") VALUES ($owner" + string.Concat(cols.Select(k => ",$" + k)) + ")", row, owner);
            return Results.Text(scalar(c, "SELECT last_insert_rowid()").ToString());
        }));
        app.MapPost("/{table}/update", (string table, int owner, JsonElement row) => answer(db, table, c =>
        {
            List<string> cols = columns(c, table, row);
            int n = exec(c, "UPDATE " + table + " SET " + string.Join(",", cols.Select(k => "\"" + k + "\"=$" + k)) + " WHERE id=$id AND owner=$owner", row, owner);
            return n > 0 ? Results.Text(row.GetProperty("id").ToString()) : Results.NotFound("no such row");
        }));
        return app;
    }

    static IResult answer(string db, string table, Func<SqliteConnection, IResult> work)
    {
        try
        {
            using SqliteConnection c = open(db);
            if (scalar(c, "SELECT count(*) FROM sqlite_master WHERE type='table' AND name=$owner", table) == 0)
                return Results.NotFound("unknown table " + table);
            return work(c);
        }
        catch (Exception e) when (e is SqliteException || e is KeyNotFoundException || e is InvalidOperationException)
        {
            return Results.BadRequest(e.Message);
        }
    }

    static SqliteConnection open(string db)
    {
        SqliteConnection c = new SqliteConnection(db);
        c.Open();
        return c;
    }

    static SqliteCommand command(SqliteConnection c, string sql, object owner)
    {
        SqliteCommand cmd = c.CreateCommand();
        cmd.CommandText = sql;
        if (owner != null) cmd.Parameters.AddWithValue("$owner", owner);
        return cmd;
    }

    static long scalar(SqliteConnection c, string sql, object owner = null)
    {
        using SqliteCommand cmd = command(c, sql, owner);
        return (long)cmd.ExecuteScalar();
    }

    // The row's keys that are columns of the table, but for id and owner; nulls are left to the defaults.
    static List<string> columns(SqliteConnection c, string table, JsonElement row)
    {
        using SqliteCommand cmd = command(c, "SELECT name FROM pragma_table_info($owner)", table);
        using SqliteDataReader r = cmd.ExecuteReader();
        List<string> cols = new List<string>();
        while (r.Read())
            if (r.GetString(0) != "id" && r.GetString(0) != "owner" && row.TryGetProperty(r.GetString(0), out JsonElement v) && v.ValueKind != JsonValueKind.Null)
                cols.Add(r.GetString(0));
        return cols;
    }

    static int exec(SqliteConnection c, string sql, JsonElement? row, object owner = null)
    {
        using SqliteCommand cmd = command(c, sql, owner);
        if (row != null)
            foreach (JsonProperty p in row.Value.EnumerateObject())
                cmd.Parameters.AddWithValue("$" + p.Name, p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetDouble() : p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.ToString());
        return cmd.ExecuteNonQuery();
    }
}
