// Shared by the plug-in's pages: the query string, read once when the page loads, and two helpers.
var query = {};
var pairs = location.search.substring(1).split('&');
for (var i = 0; i < pairs.length; i++) {
  var at = pairs[i].indexOf('=');
  if (at > 0) query[pairs[i].substring(0, at)] = decodeURIComponent(pairs[i].substring(at + 1).replace(/\+/g, ' '));
}
function show(id, text) {
  var element = document.getElementById(id);
  element.innerHTML = '';
  element.appendChild(document.createTextNode(text || ''));
}
function fetchElement(id) {
  var element = document.getElementById(id);
  return element ? element.value : null;
}
