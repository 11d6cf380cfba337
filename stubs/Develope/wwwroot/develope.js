// Stand-in for the Develope CMS framework: the front's small script (load hooks, lightbox, cookies, dialogs, form submit).
(function () {
    var loaded = {};
    window.app = window.app || {
        // runs fn once the page is loaded (at once when it already is); name only labels the hook
        load: function (name, fn) {
            if (loaded[name + fn]) return;
            loaded[name + fn] = true;
            if (document.readyState === 'loading') document.addEventListener('DOMContentLoaded', fn);
            else setTimeout(fn, 0);
        }
    };

    // shows the linked image of an element matching the selector in an overlay; arrows move within the group
    window.lightbox = function (selector) {
        document.querySelectorAll(selector).forEach(function (el) {
            if (el.dataset.lightboxBound) return;
            el.dataset.lightboxBound = '1';
            el.addEventListener('click', function (e) {
                var href = el.getAttribute('href');
                if (!href || !/\.(jpe?g|png|gif|webp|svg)(\?|$)/i.test(href)) return;
                e.preventDefault();
                var items = Array.prototype.slice.call(document.querySelectorAll(selector)).map(function (a) { return a.getAttribute('href'); });
                var index = Math.max(items.indexOf(href), 0);
                var overlay = document.createElement('div');
                overlay.className = 'lightbox-overlay';
                overlay.style.cssText = 'position:fixed;inset:0;background:rgba(0,0,0,.8);display:flex;align-items:center;justify-content:center;z-index:10000;cursor:pointer';
                var img = document.createElement('img');
                img.style.cssText = 'max-width:90%;max-height:90%';
                img.src = items[index];
                overlay.appendChild(img);
                var keys = function (k) {
                    if (k.key === 'ArrowRight') img.src = items[index = (index + 1) % items.length];
                    else if (k.key === 'ArrowLeft') img.src = items[index = (index + items.length - 1) % items.length];
                    else if (k.key === 'Escape') close();
                };
                var close = function () { overlay.remove(); document.removeEventListener('keydown', keys); };
                overlay.addEventListener('click', close);
                document.addEventListener('keydown', keys);
                document.body.appendChild(overlay);
            });
        });
        return '';
    };

    window.webTools = {
        getCookie: function (name) {
            var parts = document.cookie ? document.cookie.split('; ') : [];
            for (var i = 0; i < parts.length; i++) {
                var eq = parts[i].indexOf('=');
                if (decodeURIComponent(parts[i].substring(0, eq)) === name) return decodeURIComponent(parts[i].substring(eq + 1));
            }
            return null;
        },
        setCookie: function (name, value, maxAgeSeconds, path) {
            var cookie = encodeURIComponent(name) + '=' + encodeURIComponent(value == null ? '' : value) + '; path=' + (path || '/') + '; samesite=lax';
            if (maxAgeSeconds != null) cookie += '; max-age=' + Math.round(maxAgeSeconds);
            document.cookie = cookie;
        },
        deleteCookie: function (name, path) {
            document.cookie = encodeURIComponent(name) + '=; path=' + (path || '/') + '; max-age=0';
        },
        prompt: function (text, value) { return window.prompt(text, value || ''); },
        confirm: function (text) { return window.confirm(text); },
        alert: function (text) { window.alert(text); return null; },
        loading: function (show) {
            var el = document.getElementById('system-loading');
            if (show && !el) {
                el = document.createElement('div');
                el.id = 'system-loading';
                el.className = 'system-loading';
                el.style.cssText = 'position:fixed;inset:0;background:rgba(255,255,255,.5);z-index:9999;cursor:wait';
                document.body.appendChild(el);
            } else if (!show && el) el.remove();
            return null;
        },
        submitForm: function (id) {
            var form = document.getElementById(id);
            if (!form) return;
            form.submit();
        }
    };
})();
