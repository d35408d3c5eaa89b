/*
 * Holds the application's working mode, either MARKET or RESTAURANT, read from the APP_MODE
 * setting and cached in memory. The first read of CurrentMode loads and normalizes the setting
 * under a lock; later reads return the cache. UpdateMode writes the setting and then updates the
 * cache, while ApplyModeLocalCache changes only the cache. Both raise ModeChanged outside the
 * lock, only when the normalized value differs. InvalidateCache clears the cache so the next read
 * goes back to the database.
 */
using System;
using MelsaFen.Business;

namespace MelsaFen.utils.Restaurant
{
    public static class RestaurantMode
    {
        public const string SettingKey = "APP_MODE";
        public const string ModeMarket = "MARKET";
        public const string ModeRestaurant = "RESTAURANT";

        public const int InHouseProviderId = 999;
        public const string OrderIdPrefix = "RST-";
        public const int WalkInTableId = -1;
        public const int WalkInAreaId = -1;

        private static readonly object _lock = new object();
        /// <summary>
        /// Null means "not loaded yet". Every read and write of it goes through _lock.
        /// </summary>
        private static string _cachedMode;

        /// <summary>Çalışma modu (Restoran/Market) değiştiğinde tetiklenir.</summary>
        public static event EventHandler<string> ModeChanged;

        public static string CurrentMode
        {
            get
            {
                lock (_lock)
                {
                    if (_cachedMode != null)
                        return _cachedMode;
                    try
                    {
                        var db = new DBOperations();
                        _cachedMode = NormalizeMode(db.GetSetting(SettingKey));
                    }
                    catch
                    {
                        // On a database failure the result is MARKET, but nothing is cached. The
                        // next read tries the database again.
                        return ModeMarket;
                    }
                    return _cachedMode;
                }
            }
        }

        public static string NormalizeMode(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return ModeMarket;
            var normalized = value.Trim().ToUpperInvariant();
            // The Turkish spelling RESTORAN is also accepted. Any other non-empty text, like empty
            // or null input, becomes MARKET.
            return normalized == "RESTORAN" || normalized == ModeRestaurant ? ModeRestaurant : ModeMarket;
        }

        public static bool IsRestaurantMode =>
            string.Equals(CurrentMode, ModeRestaurant, StringComparison.Ordinal);

        public static bool IsMarketMode =>
            string.Equals(CurrentMode, ModeMarket, StringComparison.Ordinal);

        /// <summary>
        /// Ayarı veritabanına yazmadan yalnız önbelleği günceller; mod değiştiyse <see cref="ModeChanged"/> tetiklenir.
        /// </summary>
        public static void ApplyModeLocalCache(string newMode)
        {
            var normalized = NormalizeMode(newMode);
            string old;
            // Only the swap is locked. The event below is raised after the lock is released, so
            // handlers may read CurrentMode without deadlocking.
            lock (_lock)
            {
                old = _cachedMode;
                _cachedMode = normalized;
            }

            // If the cache was never loaded, old is null, so the first call always raises
            // ModeChanged even if the stored mode is the same.
            if (!string.Equals(old, normalized, StringComparison.Ordinal))
            {
                try
                {
                    // Handlers receive a null sender and the normalized mode string. A handler
                    // exception is logged and does not reach the caller.
                    ModeChanged?.Invoke(null, normalized);
                }
                catch (Exception ex)
                {
                    Logger.Error("RestaurantMode.ModeChanged", ex.Message);
                }
            }
        }

        public static void UpdateMode(string newMode)
        {
            var normalized = NormalizeMode(newMode);
            string old;
            lock (_lock)
            {
                // Loads the stored mode first so that old reflects what was persisted. This keeps
                // the change check below from firing spuriously; if the load fails, MARKET is
                // assumed.
                if (_cachedMode == null)
                {
                    try
                    {
                        var db = new DBOperations();
                        _cachedMode = NormalizeMode(db.GetSetting(SettingKey));
                    }
                    catch
                    {
                        _cachedMode = ModeMarket;
                    }
                }
                old = _cachedMode;
            }

            // The setting is written before the cache changes. If the write throws, the cache
            // keeps the old mode, no event fires and the exception is rethrown to the caller.
            try
            {
                var db = new DBOperations();
                db.UpdateSetting(SettingKey, normalized);
            }
            catch (Exception ex)
            {
                Logger.Error("RestaurantMode.UpdateMode", ex.Message);
                throw;
            }

            lock (_lock)
                _cachedMode = normalized;

            if (!string.Equals(old, normalized, StringComparison.Ordinal))
            {
                try
                {
                    ModeChanged?.Invoke(null, normalized);
                }
                catch (Exception ex)
                {
                    Logger.Error("RestaurantMode.ModeChanged", ex.Message);
                }
            }
        }

        /// <summary>
        /// Forces the next CurrentMode read to reload from the database. No ModeChanged is raised
        /// here.
        /// </summary>
        public static void InvalidateCache()
        {
            lock (_lock)
                _cachedMode = null;
        }
    }
}
