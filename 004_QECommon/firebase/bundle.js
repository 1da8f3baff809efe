// The script of the local web service's page (/firebase/bundle.js), in its plainest form: it keeps the
// events that the page is given in order and writes each to the console; no analytics service is reached.
(function () {
    var events = [];
    window.logEvent = function (name, params) {
        var e = { name: name, params: params || {}, time: Date.now() };
        events.push(e);
        console.log("event", JSON.stringify(e));
        return events.length;
    };
    window.loggedEvents = function () { return events.slice(); };
})();
