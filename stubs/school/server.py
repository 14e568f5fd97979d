# Stand-in for the school's web systems (public data platform login, its switch to eams, the eams
# grade and exam pages, the public timetable page). Every page is built from students.json for the
# logged-in student. Usage: python3 server.py PORT (nginx hands hosts under .school.example to it).
import json, os, secrets, sys
from html import escape
from http.cookies import SimpleCookie
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

STUDENTS = json.load(open(os.path.join(os.path.dirname(__file__), 'students.json'), encoding='utf-8'))
ids_sessions, tickets, eams_sessions = {}, {}, {}


def cells(values, tag='td'):
    return '<tr>%s</tr>' % ''.join('<%s>%s</%s>' % (tag, escape(str(v)), tag) for v in values)


def summary(grades):  # 门数, 平均分, 总学分, 学分加权绩点
    credit = sum(g[5] for g in grades)
    return [len(grades), '%.2f' % (sum(g[6] for g in grades) / len(grades)), credit, '%.2f' % (sum(g[5] * g[7] for g in grades) / credit)]


def gpa_page(s):
    grades = s['grades']
    terms = sorted({(g[0], g[1]) for g in grades})
    rows = ''.join(cells(list(t) + summary([g for g in grades if (g[0], g[1]) == t])) for t in terms)
    rows += cells(['在校汇总'] + summary(grades), 'th') + cells(['统计时间：2014-07-10'])
    detail = ''.join(cells([g[0] + ' ' + g[1], g[2], g[2] + '.01', g[3], g[4], g[5], '', g[6], g[7]]) for g in grades)
    return '<table><tbody>%s</tbody></table><div></div><div></div><div><table><tbody>%s</tbody></table></div>' % (rows, detail)


def exam_page(s):
    rows = [cells(['序号', '课程代码', '课程名称', '考试类型', '考试日期', '考试时间', '考试地点', '考试情况'], 'th')]
    rows += [cells([i + 1, e[0], e[1], e[2]] + (e[3:] if e[3] else ['[考试情况尚未发布]'])) for i, e in enumerate(s['exams'])]
    return '<table>%s%s</table>' % (''.join(rows), cells(['共%d门' % len(s['exams'])]))


class Handler(BaseHTTPRequestHandler):
    def send(self, body, cookie=None, location=None):
        self.send_response(302 if location else 200)
        if cookie:
            self.send_header('Set-Cookie', '%s=%s; Path=/' % cookie)
        if location:
            self.send_header('Location', location)
        data = ('<html><body>%s</body></html>' % body).encode()
        self.send_header('Content-Type', 'text/html; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        form = parse_qs(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode())
        no, password = form.get('username', [''])[0], form.get('password', [''])[0]
        if urlsplit(self.path).path != '/login' or STUDENTS.get(no, {}).get('password') != password:
            return self.send('用户名或密码错误')
        token = secrets.token_hex(8)
        ids_sessions[token] = no
        self.send('登录成功', ('CASTGC', token))

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        cookie = {k: m.value for k, m in SimpleCookie(self.headers.get('Cookie', '')).items()}
        if url.path == '/kb/student':
            lessons = STUDENTS.get(query.get('xh'), {}).get('lessons', [])
            return self.send('<table>%s%s</table>' % (cells(['星期', '节次', '课程', '教师', '地点', '周次'], 'th'), ''.join(map(cells, lessons))))
        if url.path == '/switch' and query.get('system') == 'eams' and cookie.get('CASTGC') in ids_sessions:
            ticket = secrets.token_hex(8)
            tickets[ticket] = ids_sessions[cookie['CASTGC']]
            return self.send('', location='http://eams.school.example/eams/login?ticket=' + ticket)
        if url.path == '/eams/login' and query.get('ticket') in tickets:
            token = secrets.token_hex(8)
            eams_sessions[token] = tickets.pop(query['ticket'])
            return self.send('eams', ('JSESSIONID', token))
        student = STUDENTS.get(eams_sessions.get(cookie.get('JSESSIONID')))
        if student and url.path == '/eams/teach/grade/course/person!historyCourseGrade.action':
            return self.send(gpa_page(student))
        if student and url.path == '/eams/stdExamTable!examTable.action':
            return self.send(exam_page(student))
        self.send('请先登录')


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
