using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.DocumentDb;

/// <summary>
/// One SQLite file, &lt;dataDir&gt;/ManicTimeServer.db, with one table of JSON documents by collection and id.
/// </summary>
public class DocumentDatabase
{
    private readonly string _connectionString;

    public DocumentDatabase(GlobalAppSettings appSettings)
    {
        FilePath = Path.Combine(appSettings.GetSnapshot().DataDir(), "ManicTimeServer.db");
        _connectionString = new SqliteConnectionStringBuilder { DataSource = FilePath, Pooling = false }.ToString();
    }

    public string FilePath { get; }

    public async Task CreateAsync(CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await ExecuteAsync(connection, "CREATE TABLE IF NOT EXISTS Documents (Collection TEXT NOT NULL, Id TEXT NOT NULL, Json TEXT NOT NULL, UpdatedUtcTime TEXT NOT NULL, PRIMARY KEY (Collection, Id))", cancellationToken).ConfigureAwait(false);
    }

    public async Task<T?> GetAsync<T>(string collection, string id, CancellationToken cancellationToken = default) where T : class
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = CreateCommand(connection, "SELECT Json FROM Documents WHERE Collection = $collection AND Id = $id", collection, id);
        var json = (string?)await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);
        return json == null ? null : JsonConvert.DeserializeObject<T>(json);
    }

    public async Task<T[]> GetAllAsync<T>(string collection, CancellationToken cancellationToken = default)
    {
        var result = new List<T>();
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = CreateCommand(connection, "SELECT Json FROM Documents WHERE Collection = $collection", collection);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            result.Add(JsonConvert.DeserializeObject<T>(reader.GetString(0))!);
        }

        return result.ToArray();
    }

    public async IAsyncEnumerable<DocumentMetadata> GetMetadataAsync(string collection, DocumentQuery query, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = CreateCommand(connection, "SELECT Id, UpdatedUtcTime FROM Documents WHERE Collection = $collection", collection);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            yield return new DocumentMetadata(reader.GetString(0), DateTime.Parse(reader.GetString(1), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
        }
    }

    public async Task SaveAsync(string collection, string id, object document, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = CreateCommand(connection, "INSERT OR REPLACE INTO Documents (Collection, Id, Json, UpdatedUtcTime) VALUES ($collection, $id, $json, $time)", collection, id);
        command.Parameters.AddWithValue("$json", JsonConvert.SerializeObject(document));
        command.Parameters.AddWithValue("$time", DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<bool> DeleteAsync(string collection, string id, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenAsync(cancellationToken).ConfigureAwait(false);
        await using var command = CreateCommand(connection, "DELETE FROM Documents WHERE Collection = $collection AND Id = $id", collection, id);
        return await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false) > 0;
    }

    private async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken)
    {
        var connection = new SqliteConnection(_connectionString);
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
        return connection;
    }

    private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, string collection, string? id = null)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        command.Parameters.AddWithValue("$collection", collection);
        if (id != null)
        {
            command.Parameters.AddWithValue("$id", id);
        }

        return command;
    }

    private static async Task ExecuteAsync(SqliteConnection connection, string sql, CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }
}
